/*
 * On Start, adds a CurvedUIVertexEffect to this object, to each direct child and to each
 * grandchild, while deeper descendants get none. The class also holds the label, button and
 * binding text for one VR binding row.
 */
using CurvedUI;
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class InputUIVR : MonoBehaviour
    {
        public Text label;
        public Button input;
        public Text binding;

        void Start()
        {
            gameObject.AddComponent<CurvedUIVertexEffect>();
            for (int i = 0; i < this.transform.childCount; i++)
            {
                var child = this.transform.GetChild(i);
                child.gameObject.AddComponent<CurvedUIVertexEffect>();

                for (int j = 0; j < child.childCount; j++)
                {
                    child.GetChild(j).gameObject.AddComponent<CurvedUIVertexEffect>();
                }
            }
        }
    }
}
