/*
 * Holds the label and input field for one binding row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class InputUI : MonoBehaviour
    {
        public Text label;
        public InputField input;
    }
}
