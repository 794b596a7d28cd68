/*
 * References for one skybox entry: its renderer, name label and background.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class SkyboxItem : MonoBehaviour
    {
        public Renderer render;
        public Text skyName;
        public GameObject bg;
    }
}
