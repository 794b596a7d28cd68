/*
 * A file-browser entry: Set stores the browser, label text, full path and id and shows the text,
 * and OnClick asks that browser to go to the stored path, so Set must run before any click. Start
 * adds a vertex effect to the button and its direct children.
 */
using UnityEngine.UI;
using UnityEngine;

namespace DalvaRen.UI
{
    public class DirectoryButton : MonoBehaviour
    {
        public Text label;

        [HideInInspector]
        public string text, fullPath;

        [HideInInspector]
        public int id;

        private FileBrowser browser;

        void Start()
        {

            gameObject.AddComponent<CurvedUI.CurvedUIVertexEffect>();
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.AddComponent<CurvedUI.CurvedUIVertexEffect>();
            }

        }

        public void Set(FileBrowser b, string txt, string path, int i)
        {
            browser = b;
            text = txt;
            fullPath = path;
            id = i;

            label.text = text;
        }

        public void OnClick()
        {
            browser.GotoDirectory(fullPath);
        }
    }
}
