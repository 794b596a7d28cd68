/*
 * Serializable pairing of a file extension with its icon sprite.
 */
using UnityEngine;

namespace DalvaRen.UI
{
    [System.Serializable]
    public class FileIcon
    {
        public string extension;

        public Sprite icon;
    }
}
