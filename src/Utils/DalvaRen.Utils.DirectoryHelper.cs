/*
 * Gathers the files in one directory that match any of several search patterns, such as "*.png".
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DalvaRen.Utils
{
    public static class DirectoryExtension
    {
        public static string[] GetFilesByExtensions(string path, params string[] extensions)
        {
            if (extensions == null)
                throw new ArgumentNullException("null extensions");

            List<string> files = new List<string>();
            // Each pattern runs its own search, so results are grouped by pattern and a file
            // matching two patterns appears twice.
            foreach (var ext in extensions)
            {
                files.AddRange(Directory.GetFiles(path, ext));
            }

            return files.ToArray();
        }
    }
}
