/*
 * Game profiles come in two kinds behind IProfile: built-in ones read their bytes from an
 * addressable asset on first access, and custom ones read them from a file path and take their
 * text from a MetaProfile. Both cache the bytes after the first successful read. ProfileDB holds
 * the serialized list of built-in profiles and exposes them by position.
 */
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace DalvaRen
{
    /// <summary>
    /// Serializable with public fields so Unity can store these entries inside ProfileDB's
    /// serialized profiles list.
    /// </summary>
    [Serializable]
    public class Profile : IProfile
    {
        public string id;

        public string title = string.Empty;

        public string company = string.Empty;

        public string des = string.Empty;

        public string creator = string.Empty;
        
        public AssetReference address;
        /// <summary>
        /// Stays null until the asset load completes and the completion callback fills it.
        /// </summary>
        private byte[] data;
        public Sprite artwork;

        /// <summary>
        /// Set only after data is assigned and the asset released, so a reader that sees true also
        /// sees the filled data.
        /// </summary>
        private volatile bool init = false;

        public string Id
        {
            get
            {
                return id;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public string GameDev
        {
            get
            {
                return company;
            }
        }

        public string Des
        {
            get
            {
                return des;
            }
        }

        public string Maker
        {
            get
            {
                return creator;
            }
        }

        /// <summary>
        /// The first read loads the asset on the main thread and blocks in a busy loop until it
        /// finishes; init is volatile so the loop sees the update.
        /// </summary>
        public byte[] Data {
            get {
                if (!init)
                {
                    // Both starting the load and storing its result go through RunInMainThread, so
                    // the fields are written only from the main thread.
                    Misc.RunInMainThread(() => {
                        address.LoadAssetAsync<TextAsset>().Completed += handle => {
                            Misc.RunInMainThread(() => {
                                // The bytes are taken from the loaded TextAsset before
                                // ReleaseAsset frees it on the next line.
                                data = handle.Result.bytes;
                                address.ReleaseAsset();
                                init = true;
                            });
                        };
                    });
                    // Called on the main thread, this loop never ends because the completion it
                    // waits for also runs on the main thread.
                    do { } while (!init);
                }
                return data;
            }
        }

        public bool IsBuiltIn {
            get {
                // Always true here and always false in CustomProfile, which separates asset-backed
                // profiles from file-backed ones.
                return true;
            }
        }
    }

    public class CustomProfile : IProfile
    {
        public string Filename
        {
            get;
            private set;
        }

        public string path;

        public MetaProfile meta;
        public Sprite artwork;
        /// <summary>
        /// Null until the first Data read; if ReadAllBytes throws, it stays null and the next read
        /// tries the file again.
        /// </summary>
        private byte[] data;

        public string Id
        {
            get
            {
                return meta.Id;
            }
        }

        public string Title
        {
            get
            {
                // Falls back to the file name without extension when the profile has no title.
                if (string.IsNullOrEmpty(meta.Title))
                {
                    return Filename;
                }
                return meta.Title;
            }
        }

        public string GameDev
        {
            get
            {
                return meta.GameDev;
            }
        }

        public string Des
        {
            get
            {
                return meta.Des;
            }
        }

        public string Maker
        {
            get
            {
                return meta.Maker;
            }
        }

        public byte[] Data {
            get {
                // The file is read on first access and cached for later reads.
                if (data == null)
                {
                    data = System.IO.File.ReadAllBytes(path);
                }
                return data;
            }
        }

        public bool IsBuiltIn {
            get {
                return false;
            }
        }

        public CustomProfile(MetaProfile _meta, string _path)
        {
            meta = _meta;
            path = _path;
            // Computed once from path, for example "roms/Game.nes" gives "Game", which Title shows
            // when the metadata has no title.
            Filename = Path.GetFileNameWithoutExtension(path);
        }
    }

    public class ProfileDB : ScriptableObject
    {
        [SerializeField]
        List<Profile> profiles;
        private int ver = 1;

        List<CustomProfile> customProfiles;

        /// <summary>
        /// Only built-in profiles are reachable here; an index outside 0 to Count - 1 throws from
        /// the list.
        /// </summary>
        public IProfile this[int index]
        {
            get
            {
                return profiles[index];
            }
        }

        public int Count
        {
            get
            {
                return profiles.Count;
            }
        }
    }
}
