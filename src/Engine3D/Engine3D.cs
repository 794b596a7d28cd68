using System;
using System.IO;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Joins the core to the 3D side: each frame's tiles become a Frame on the emulation thread,
    /// mesh work runs on the main thread in Process, and the .3dn profile of the game is loaded
    /// when a game starts and saved on request.
    /// </summary>
    public static class Engine3D
    {
        static GameProfile profile = new GameProfile();
        static int frameCount;
        static string loadedKey;

        public static GameProfile Profile
        {
            get { return profile; }
            private set { profile = value ?? new GameProfile(); }
        }

        public static void Init(VideoInfo info)
        {
            frameCount = 0;
            Reset();
            if (Engine.Ins != null)
            {
                Engine.Ins.onStart += LoadProfile;
                Engine.Ins.onLoad += OnLoad;
            }
        }

        /// <summary>
        /// Emulation thread: the core reuses its buffers, so the tiles and palette are copied
        /// into a free frame, grouped into shapes, and the frame is published.
        /// </summary>
        public static void RenderVideoCallback(TileData[] data, int count, byte[] palette, int maskX, int maskY)
        {
            var frame = FrameManager.Ins.GetBuildFrame();
            frame.Build(data, count, palette, maskX, maskY, ++frameCount);
            FrameManager.Ins.Publish(frame);
        }

        /// <summary>
        /// Main thread: builds queued meshes until endTime (Engine time), so PatternManager.Progress
        /// reaches 1.
        /// </summary>
        public static void Process(float endTime)
        {
            PatternManager.Process(() => Engine.Ins != null ? Engine.Ins.time : 0f, endTime);
        }

        /// <summary>
        /// The script section of a format 1 save state: an int count, then that many floats.
        /// Returns the bytes read.
        /// </summary>
        public static int LoadState(byte[] buf, long index)
        {
            if (buf == null || buf.Length - index < 4) return 0;
            using (var reader = new BinaryReader(new MemoryStream(buf, (int)index, buf.Length - (int)index)))
            {
                int count = reader.ReadInt32();
                var data = new float[count];
                for (int i = 0; i < count; i++) data[i] = reader.ReadSingle();
                ScriptManager.Ins.Data = data;
                return (int)reader.BaseStream.Position;
            }
        }

        static string Path3DNFile
        {
            get { return Path.Combine(Info.Path3DN, Path.ChangeExtension(Path.GetFileName(Info.RomName), Info.Ext3DN)); }
        }

        static string GameKey
        {
            get
            {
                var game = Engine.Ins == null ? null : Engine.Ins.currentGame;
                return SettingManager.IsProfileMode && game != null ? "game " + game.Id : "rom " + Info.RomName;
            }
        }

        /// <summary>
        /// Writes the profile of Info.RomName to Info.Path3DN; an older file is kept as .bak.
        /// </summary>
        public static void Save3DN()
        {
            Profile.Ver = Info.Format3DN;
            Directory.CreateDirectory(Info.Path3DN);
            var path = Path3DNFile;
            using (var ms = new MemoryStream())
            {
                ProtobufHelper.Serializer.Serialize(ms, Profile);
                if (File.Exists(path)) File.Copy(path, Path.ChangeExtension(path, Info.BakExt), true);
                File.WriteAllBytes(path, ms.ToArray());
            }
            Debug.Log("3D data saved to " + path);
        }

        /// <summary>
        /// Drops the current profile, then reads the .3dn file of Info.RomName if there is one.
        /// </summary>
        public static void Load3DN()
        {
            Reset();
            loadedKey = GameKey;
            var path = Path3DNFile;
            if (!File.Exists(path)) return;
            using (var fs = File.OpenRead(path)) Load(fs);
        }

        public static void Reset()
        {
            PatternManager.Reset();
            ScriptManager.Ins.Clear();
            FrameManager.Ins.ClearSelection();
            FrameManager.Ins.tracker.Stop();
            Profile = new GameProfile();
            loadedKey = null;
        }

        static void Load(Stream stream)
        {
            var loaded = new GameProfile();
            try
            {
                ProtobufHelper.Serializer.Deserialize(stream, loaded, typeof(GameProfile));
                Profile = loaded;
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot load the 3D profile: " + e.Message);
                var key = loadedKey;
                Reset();
                loadedKey = key;
            }
        }

        // A game starts: in profile mode its profile data, otherwise the .3dn file of the ROM.
        static void LoadProfile()
        {
            var game = Engine.Ins == null ? null : Engine.Ins.currentGame;
            if (SettingManager.IsProfileMode && game != null)
            {
                Reset();
                loadedKey = GameKey;
                var data = game.Data;
                if (data != null) Load(new MemoryStream(data));
            }
            else Load3DN();
        }

        // A loaded state may belong to another game; the state's script data stays.
        static void OnLoad()
        {
            if (GameKey == loadedKey) return;
            var data = ScriptManager.Ins.Data;
            LoadProfile();
            ScriptManager.Ins.Data = data;
        }
    }
}
