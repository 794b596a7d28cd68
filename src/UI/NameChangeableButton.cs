/*
 * Turns a label button into an in-place text editor when it is clicked with Shift held. Each
 * change to the input is copied into the label and raised through onChangeName with this button's
 * index. Ending the edit hides the field again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class NameChangeableButton : MonoBehaviour
    {
        /// <summary>
        /// Starts as an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action<int, string> onChangeName = (x,y)=>{};
        private InputField ip;
        private Text text;
        private Button button;
        public int index;

        void Start()
        {
            text = transform.GetChild(0).GetComponent<Text>();
            button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
            ip = GetComponentInChildren<InputField>();
            ip.gameObject.SetActive(false);
            ip.onEndEdit.AddListener(OnEndEdit);
            ip.onValueChanged.AddListener(OnValueChanged);
        }

        void OnValueChanged(string newText)
        {
            text.text = newText;
            onChangeName(index, newText);
        }

        void OnEndEdit(string text)
        {
            ip.gameObject.SetActive(false);
        }

        void OnClick()
        {
            // A plain click does nothing here. Only a click with either Shift key held opens the
            // editor, seeded with the current label.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
            ip.SetValue(text.text);
            ip.gameObject.SetActive(true);
            ip.Select();
            }
        }
    }
}
