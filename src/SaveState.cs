/*
 * Keeps save-state slots and their metadata. SaveStateDB loads a protobuf list of SaveConfig
 * entries from sav.cfg, deletes entries whose game is no longer known, holds the quick save apart
 * from the numbered slots, and writes the list back on quit. Each SaveConfig maps a slot id to a
 * .sav path and a game id, and carries a screenshot texture that protobuf-net stores through the
 * Texture2DSur surrogate as raw bytes together with size and format.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DalvaRen
{

    /// <summary>
    /// protobuf-net converts Texture2D to and from this class through the implicit operators; null
    /// converts to null in both directions.
    /// </summary>
    [ProtoContract]
    public class Texture2DSur
    {
        [ProtoMember(1)]
        int width;
        [ProtoMember(2)]
        int height;
        [ProtoMember(3)]
        TextureFormat format;

        [ProtoMember(4)]
        byte[] data;

        public static implicit operator Texture2DSur(Texture2D tex)
        {
            if (tex == null)
            {
                return null;
            }
            return new Texture2DSur
            {
                width = tex.width,
                height = tex.height,
                format = tex.format,
                data = tex.GetRawTextureData(),
            };
        }

        public static implicit operator Texture2D(Texture2DSur sur)
        {
            if (sur == null)
            {
                return null;
            }
            // The raw bytes go into a texture of the same size and format without mipmaps, and
            // Apply uploads them.
            Texture2D tex = new Texture2D(sur.width, sur.height, sur.format, false);
            tex.LoadRawTextureData(sur.data);
            tex.Apply();
            return tex;
        }
    }

    public class SaveStateDB: MonoBehaviour
    {
        public static string SavFolder = "sav";
        const string CfgFile = "sav.cfg";
        /// <summary>
        /// Number of numbered slots created when no config loads; their ids run from "1" to "36".
        /// </summary>
        const int MaxCount = 36;
        public static SaveStateDB Ins;


        private RuntimeTypeModel Serializer { get; set; }

        string ConfigPath { get => System.IO.Path.Combine(Info.DataPath, CfgFile); }

        public List<SaveConfig> SaveList { get; set; }

        public SaveConfig QuickSave { get; set; }


        /// <summary>
        /// "quick" returns QuickSave; any other id is parsed as a one-based slot number, so "3"
        /// gives SaveList[2], which assumes the list stays in slot order.
        /// </summary>
        public SaveConfig this[string id]
        {
            get
            {
                if (!id.Equals("quick"))
                {
                    return SaveList[int.Parse(id) - 1];
                }
                return QuickSave;
            }
        }

        void Awake()
        {
            Ins = this;

            // Texture2D is registered with its surrogate, and implicit zero defaults are turned
            // off so zero values are not treated as absent.
            if (Serializer == null)
            {
                Serializer = TypeModel.Create();
                Serializer.Add(typeof(Texture2D), false).SetSurrogate(typeof(Texture2DSur));
                Serializer.UseImplicitZeroDefaults = false;
            }

            // Must come before loading, since each SlotId setter builds its path from SavFolder.
            SavFolder = System.IO.Path.Combine(Info.DataPath, SavFolder);
            Directory.CreateDirectory(SavFolder);


            try
            {
                SaveList = new List<SaveConfig>();
                using (var fs = new FileStream(ConfigPath, FileMode.Open))
                {
                    // Deserialize merges into the list just created.
                    Serializer.Deserialize(fs, SaveList, typeof(List<SaveConfig>));
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message + "\n" + ex.StackTrace);
                SaveList = new List<SaveConfig>();
                for (int i = 0; i < MaxCount; ++i)
                {
                    SaveList.Add(new SaveConfig { SlotId = (i + 1).ToString(), gameId = string.Empty, lastTime = 0 });
                }
            }

            // Validate config
            for (int i = SaveList.Count - 1; i >= 0; i--)
            {
                // Walking backwards lets the quick save be removed without shifting entries not
                // yet visited. Saves whose game GameDB no longer has are deleted from disk and
                // emptied, but they keep their slot.
                var sav = SaveList[i];
                if (!sav.Empty && GameDB.Ins[sav.gameId] == null)
                {
                    sav.Delete();
                }
                if (sav.IsQuickSave)
                {
                    QuickSave = sav;
                    SaveList.Remove(QuickSave);
                }
            }

            // With no stored quick save, an empty one is created, so QuickSave is always set once
            // Awake finishes.
            if (QuickSave == null)
            {
                QuickSave = new SaveConfig
                {
                    SlotId = "quick",
                    gameId = string.Empty,
                    lastTime = 0,
                };
            }
        }

        public void RemoveGame(Game game)
        {
            RemoveGame(game.Id);
        }

        /// <summary>
        /// Empties every numbered slot for the game. A matching quick save is deleted and QuickSave
        /// becomes null, so the "quick" indexer then returns null and SaveConfig writes no quick
        /// entry.
        /// </summary>
        public void RemoveGame(string gameId)
        {
            foreach (var save in SaveList.FindAll(config => config.gameId == gameId))
            {
                save.Delete();
            }
            if (QuickSave?.gameId == gameId)
            {
                QuickSave.Delete();
                QuickSave = null;
            }
        }

        public void Remove(string configId)
        {
            var save = SaveList.Find(config => config.Id == configId);
            Remove(save);
        }

        public void Remove(SaveConfig config)
        {
            config?.Delete();
        }

        /// <summary>
        /// The quick save is appended only while serializing and then removed, so the file holds it
        /// while SaveList keeps only numbered slots.
        /// </summary>
        public void SaveConfig()
        {
            if (QuickSave != null)
            {
                SaveList.Add(QuickSave);
            }
            using (var fs = new FileStream(ConfigPath, FileMode.Create))
            {
                Serializer.Serialize(fs, SaveList);
            }
            if (QuickSave != null)
            {
                SaveList.Remove(QuickSave);
            }
        }

        void OnApplicationQuit()
        {
            SaveConfig();
        }
    }

    /// <summary>
    /// One save slot. path is not serialized; it is rebuilt whenever SlotId is set, including
    /// during deserialization.
    /// </summary>
    [ProtoContract]
    public class SaveConfig : IItem
    {
        public const string QuickSaveName = "quick";

        string slotId;
        Texture2D tex;

        [ProtoMember(2)]
        public string gameId = string.Empty;

        public string path;

        [ProtoMember(1)]
        public string SlotId {
            get {
                return slotId;
            }
            set {
                slotId = value;
                path = value != null ? System.IO.Path.Combine(SaveStateDB.SavFolder, SlotId + ".sav") : string.Empty;
            }
        }
        /// <summary>
        /// A null value is ignored and the old texture kept; a new one also gets a full-size sprite
        /// with a centered pivot.
        /// </summary>
        [ProtoMember(3)]
        public Texture2D texture {
            get {
                return tex;
            }
            set {
                if (value != null)
                {
                    tex = value;
                    sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
        }
        [ProtoMember(4)]
        public long lastTime { get; set; }

        public Sprite sprite { get; set; }

        /// <summary>
        /// Creates a 256x192 RGB24 texture on first use, then copies pixels into it, so newTex
        /// needs the same pixel count as tex. A null newTex keeps the current pixels; the sprite is
        /// rebuilt either way.
        /// </summary>
        public void AssignSS(Texture2D newTex)
        {
            if (tex == null)
            {
                tex = new Texture2D(ScreenRecorder.SizeX, ScreenRecorder.SizeY, TextureFormat.RGB24, false);
            }
            if (newTex != null)
            {
                tex.SetPixels32(newTex.GetPixels32());
            }
            tex.Apply();
            sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }

        public bool IsRemoveable
        {
            get
            {
                return !Empty;
            }
        }

        public void Remove()
        {
            if (IsRemoveable)
            {
                SaveStateDB.Ins.Remove(this);
            }
        }

        public bool Empty {
            get
            {
                return gameId == null || gameId.Equals(string.Empty);
            }
        }

        public bool IsQuickSave
        {
            get
            {
                return SlotId.Equals(QuickSaveName);
            }
        }

        public string Id
        {
            get
            {
                return SlotId;
            }
        }

        /// <summary>
        /// Empty when GameDB has no entry for the game.
        /// </summary>
        public string Title
        {
            get
            {
                var info = GameDB.Ins[gameId];
                if (info == null) return string.Empty;
                return info.Title;
            }
        }
        public Sprite Graphic
        {
            get
            {
                return sprite;
            }
        }

        /// <summary>
        /// Removes the file, logging any failure, and clears gameId so the slot becomes Empty; the
        /// texture is kept.
        /// </summary>
        public void Delete()
        {
            try
            {
                File.Delete(path);
            }catch(System.Exception e)
            {
                Debug.LogError(e.Message);
            }
            gameId = string.Empty;
        }
    }
}
