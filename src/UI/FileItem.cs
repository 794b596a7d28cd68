/*
 * Holds one file browser entry's data as read-only properties, set once by the constructor and
 * later copied into a FileButton by FileSlotItem.
 */
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;

namespace DalvaRen.UI
{
    public class FileItem : IFileItem
    {
        public FileBrowser fb { get; private set; }

        public string text { get; private set; }

        public string path { get; private set; }

        public bool dir { get; private set; }

        public int index { get; private set; }

        public FileItem(FileBrowser _fb, string _text, string _path, bool _dir, int _i)
        {
            fb = _fb;
            text = _text;
            path = _path;
            dir = _dir;
            index = _i;
        }

        /// <summary>
        /// Select and Unselect are empty, so selection state is not kept here.
        /// </summary>
        public void Select()
        {
        }

        public void Unselect()
        {
        }
    }
}
