/*
 * Shows one file browser entry as a button with a label and icon, and adds a CurvedUIVertexEffect
 * to the button and to each of its direct children.
 */
using CurvedUI;
using DalvaRen.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class FileButton : MonoBehaviour
    {
        public Button button;

        public Image buttonImage;

        public Image fileIcon;

        public Text label;

        public Sprite selectedSprite;

        [HideInInspector]
        public string text;

        [HideInInspector]
        public string path;

        [HideInInspector]
        public bool isDir;

        [HideInInspector]
        public int id;

        private FileBrowser browser;

        private void Start()
        {
            base.gameObject.AddComponent<CurvedUIVertexEffect>();
            // Only direct children are covered; deeper descendants get no effect.
            for (int i = 0; i < base.transform.childCount; i++)
            {
                base.transform.GetChild(i).gameObject.AddComponent<CurvedUIVertexEffect>();
            }
        }

        public void Set(FileBrowser b, string txt, string _path, bool dir, int i)
        {
            browser = b;
            text = txt;
            path = _path;
            isDir = dir;
            id = i;
            label.text = text;
            // Directories use the browser's folder icon; files get one from
            // FileBrowser.GetFileIcon, based on their name text.
            if (isDir)
            {
                fileIcon.sprite = b.folderIcon;
            }
            else
            {
                fileIcon.sprite = b.GetFileIcon(txt);
            }
        }
    }
}
