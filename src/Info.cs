/*
 * Holds fixed names, extensions and formats used across the program, and resolves the install and
 * user data folders once in Awake into static properties. Those paths are null until Awake runs,
 * so components that combine them in their own Awake depend on this one running first.
 */
using System.IO;
using UnityEngine;
using ProtoBuf;
using ProtoBuf.Meta;

namespace DalvaRen
{
    public class Info : MonoBehaviour
    {
        public const string Version = "1.0.0";
        public const string Title = "3dSenVR";
        public const uint AppId = 0;
        public const string RepoURL = "https://maker.example/3dsen-maker/community";
        public const string Author = "Valtedor Studio";
        public const string SavFormat = "1";
        public const string SavSignature = "SaveState";
        public const string Format3DN = "3";
        public const string SavExt = "sav";
        public const string Ext3DN = "3dn";
        public const string BakExt = "bak";
        public const string RomExt = "nes";
        public const string ZippedRomExt = "zip";
        public const string QuickSave = "quick.sav";
        public const string CustomProfilePath = "CustomProfiles";
        public const string CoverArtPath = "CoverArt";
        public const string CoverArtExt = ".png";
        public const string OldCoverArtExt = ".jpg";

        void Awake()
        {
            // AppPath is the folder above Application.dataPath; DataPath is Unity's persistent
            // data folder, where input.cfg, sav.cfg and the sav folder are kept.
            AppPath = Directory.GetParent(Application.dataPath).FullName;
            DataPath = Application.persistentDataPath;

            ExportPath = Path.Combine(DataPath, "Export");
        }
        
        public static string AppPath
        {
            get; private set;
        }

        public static string DataPath
        {
            get; private set;
        }

        public static string RomPath { get; set; } = string.Empty;

        public static string RomName { get; set; } = string.Empty;

        public static string ExportPath
        {
            get; private set;
        }

        /// <summary>
        /// Quick saves use the data folder itself.
        /// </summary>
        public static string PathQuickSav
        {
            get
            {
                return DataPath;
            }
        }

        /// <summary>
        /// Uses the 3dn extension string as a folder name under AppPath.
        /// </summary>
        public static string Path3DN
        {
            get
            {
                return System.IO.Path.Combine(AppPath, Ext3DN);
            }
        }
    }
}
