/*
 * Builds the game catalog and keeps each game's saved settings. Awake gathers the built-in
 * profiles and then custom profiles deserialized with protobuf-net from the CustomProfiles folder.
 * It then reads per-game configs from rom.json or the older rom.cfg, drops configs that have no
 * profile, and pairs every profile with a config in a Game. GameConfig also manages each game's
 * cover art, stored as image files in the CoverArt folder and handled through Unity's
 * serialization callbacks. SaveConfig writes the configs back as JSON when the application quits,
 * and Pad turns InControl actions into one bit mask of pressed buttons.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Text;
using System.IO;
using DalvaRen.Utils;
using DalvaRen.Engine3D;
using DalvaRen.UI;
using InControl;
using ProtoBuf;
using ProtoBuf.Meta;

namespace DalvaRen
{

    /// <summary>
    /// Singleton set in Awake; other classes, GameConfig's path properties among them, reach it
    /// through Ins.
    /// </summary>
    public class GameDB : MonoBehaviour
    {
        private const string CfgFile = "rom.cfg";
        private const string CfgJson = "rom.json";
        private RuntimeTypeModel Serializer { get; set; }

        public static string CustomProfileFullPath;
        public static string CoverArtFullPath;

        public static GameDB Ins;
        public ProfileDB profileDB;
        public ProfileDB demoProfileDB;
        public Sprite placeHolder2D, placeHolder3D;

        /// <summary>
        /// Keyed by profile id, so built-in profiles, which are added first, win over custom files
        /// with the same id.
        /// </summary>
        public SortedList<string, IProfile> Profiles;
        private List<GameConfig> configDB;

        /// <summary>
        /// Games keyed by profile id; the indexer returns null for an unknown id instead of
        /// throwing.
        /// </summary>
        public SortedList<string, Game> gameDB;

        public ProfileDB ProfileDB { get { return profileDB; } }
        public int Count { get { return gameDB.Count; } }
        public Game this[string id] { get { return GetGame(id); } }
        public static Texture2D BackTexture;

        private Game GetGame(string id)
        {
            gameDB.TryGetValue(id, out Game value);
            return value;
        }

        private void Awake()
        {
            // Cover art is loaded into it, so it is not the engine's shared black texture.
            BackTexture = new Texture2D(2, 2);
            Ins = this;
            CustomProfileFullPath = System.IO.Path.Combine(Info.DataPath, "CustomProfiles");
            if (!System.IO.Directory.Exists(CustomProfileFullPath))
                System.IO.Directory.CreateDirectory(CustomProfileFullPath);

            CoverArtFullPath = System.IO.Path.Combine(Info.DataPath, "CoverArt");
            if (!System.IO.Directory.Exists(CoverArtFullPath))
                System.IO.Directory.CreateDirectory(CoverArtFullPath);

            string cfgPath = System.IO.Path.Combine(Info.DataPath, CfgFile);
            string jsonPath = System.IO.Path.Combine(Info.DataPath, CfgJson);

            Profiles = new SortedList<string, IProfile>();
            // Built-in profiles go in before any custom file is read, so a custom profile cannot
            // replace one of them.
            for (int i = 0; i < ProfileDB.Count; i++)
            {
                IProfile p = ProfileDB[i];
                Profiles[p.Id] = p;
            }

            if (Serializer == null)
            {
                Serializer = TypeModel.Create();
                // Texture2D members are serialized through the Texture2DSur surrogate type, and
                // zero values are not assumed to be implicit defaults.
                Serializer.Add(typeof(Texture2D), false).SetSurrogate(typeof(Texture2DSur));
                Serializer.UseImplicitZeroDefaults = false;
            }


            if (System.IO.Directory.Exists(CustomProfileFullPath))
            {
                // Each file has its own try block, so a file that fails to deserialize is logged
                // and skipped without stopping the rest.
                foreach (var file in System.IO.Directory.EnumerateFiles(CustomProfileFullPath, "*.3dn"))
                {
                    try
                    {
                        MetaProfile pf = new MetaProfile();
                        using (var fs = new FileStream(file, System.IO.FileMode.Open))
                        {
                            Serializer.Deserialize(fs, pf, typeof(MetaProfile));
                        }
                        if (Profiles.ContainsKey(pf.Id))
                        {
                            Debug.Log("Duplicated profiles with id " + pf.Id + " for the game " + pf.Title);
                            continue;
                        }
                        Profiles[pf.Id] = new CustomProfile(pf, file);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.ToString() + " : " + e.Message);
                    }
                }
            }

            // rom.cfg is the protobuf form and is read only when no rom.json exists; once rom.json
            // is present, rom.cfg is deleted. A read failure in either branch leaves an empty
            // config list rather than failing Awake.
            if (!System.IO.File.Exists(jsonPath))
            {
                try
                {
                    configDB = new List<GameConfig>();
                    using (var fs = new System.IO.FileStream(cfgPath, System.IO.FileMode.Open))
                    {
                        Serializer.Deserialize(fs, configDB, typeof(List<GameConfig>));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e.Message);
                    configDB = new List<GameConfig>();
                }
            }
            else
            {
                if (System.IO.File.Exists(cfgPath))
                    System.IO.File.Delete(cfgPath);
                try
                {
                    // GameConfig's cover-art paths look up GameDB.Ins.Profiles, so Ins and
                    // Profiles are both set before any config is read.
                    configDB = JsonHelper.FromJson<GameConfig>(System.IO.File.ReadAllText(jsonPath));
                }
                catch (Exception)
                {
                    configDB = new List<GameConfig>();
                }
            }

            // Walking backward lets RemoveAt drop entries without skipping the next one: for ids
            // [a, x, b] where x has no profile, only x is removed.
            for (int i = configDB.Count - 1; i >= 0; i--)
            {
                if (!Profiles.ContainsKey(configDB[i].id))
                    configDB.RemoveAt(i);
            }

            gameDB = new SortedList<string, Game>();

            // Every profile gets a Game, so the catalog has one entry per profile even when no
            // config was saved for it.
            foreach (IProfile p in Profiles.Values)
            {
                AddGame(new Game(p));
            }

        }

        public void Remove(Game game)
        {
            // Null and built-in games are ignored. A removable game's profile is a custom one, and
            // its profile file is deleted together with its config and cover art.
            if (game?.IsRemoveable == true)
            {
                gameDB.Remove(game.Id);
                configDB.Remove(game.config);
                var p = (CustomProfile)game.profile;
                if (File.Exists(p.path))
                    File.Delete(p.path);

                if(File.Exists(game.config.CoverArtPath))
                    File.Delete(game.config.CoverArtPath);
            }
        }

        public void Remove(string id)
        {
            // An unknown id yields null, which the other overload ignores.
            Remove(this[id]);
        }

        /// <summary>
        /// Errors, including a profile without an id, are caught below and shown as a notification
        /// instead of being thrown to the caller.
        /// </summary>
        public void ImportProfile(string path, bool copy = true)
        {
            try
            {
                MetaProfile profile = new MetaProfile();
                using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Open))
                {
                    Serializer.Deserialize(fs, profile, typeof(MetaProfile));
                }
                if (string.IsNullOrEmpty(profile.Id))
                {
                    throw new Exception(path + "has an obsolate or wrong profile format. This profile is not compatible with the current version of 3dSen.");
                }
                Game g = null;
                gameDB.TryGetValue(profile.Id, out g);
                // The copy keeps the source's file name, so an import overwrites any custom file
                // with that name.
                string name = System.IO.Path.GetFileName(path);
                string dest = System.IO.Path.Combine(CustomProfileFullPath, name);
                // For a new id, the file is copied in, registered in Profiles and given a Game
                // with a new or saved config.
                if (g == null)
                {
                    // This is a new proflie
                    System.IO.File.Copy(path, dest, true);
                    var newp = new CustomProfile(profile, dest);
                    Profiles[newp.Id] = newp;
                    g = new Game(newp);
                    AddGame(g);
                    Debug.Log("Profile " + g.Title + " has just been updated.");
                }
                else
                {
                    // An existing built-in id is left alone. For a custom one, only the file on
                    // disk and the recorded path change; the loaded profile object and its Game
                    // are kept.
                    if (!g.profile.IsBuiltIn)
                    {
                        var op = (CustomProfile)g.profile;
                        // The old file is deleted before copying, unless it is the source; a source
                        // that already is the destination is not copied onto itself.
                        if (op.path != path)
                            System.IO.File.Delete(op.path);
                        if (dest != path)
                            System.IO.File.Copy(path, dest, true);
                        op.path = dest;
                        Debug.Log("Profile " + g.Title + " has just been updated.");
                    }
                }
            }
            catch (Exception e)
            {
                NotificationManager.Ins.Notify(e.Message, NotificationManager.MsgType.Normal, 4);
                Debug.LogErrorFormat(" Profile Import failed with msg {0}", e.Message);
                return;
            }

        }

        private void AddGame(Game game)
        {
            // A saved config with the same id is reused, so play time, ROM path and cover art
            // carry over; an empty saved title is filled from the profile title.
            game.config = configDB.Find(config => config.id == game.Id);
            if (game.config == null)
            {
                game.config = new GameConfig(game);
                configDB.Add(game.config);
            }
            else if (string.IsNullOrEmpty(game.config.title))
                game.config.title = game.profile.Title;
            // Assigning by key replaces any Game already stored under this id.
            gameDB[game.Id] = game;
        }

        public void SaveConfig()
        {
            // The list is rebuilt from gameDB, so configs of removed games are not written.
            configDB.Clear();
            foreach (var game in gameDB.Values)
            {
                configDB.Add(game.config);
            }
            string cfgPath = System.IO.Path.Combine(Info.DataPath, CfgFile);
            string jsonPath = System.IO.Path.Combine(Info.DataPath, CfgJson);

            File.WriteAllText(jsonPath, JsonHelper.ToJson(configDB, true));
            return;

        }


        public IList<Game> GetList()
        {
            // Returns the SortedList's live view of values, ordered by id. The overload below
            // copies the values before sorting, so callers can sort without touching gameDB.
            return gameDB.Values;
        }

        public List<Game> GetList(Comparison<Game> com)
        {
            List<Game> res = new List<Game>(gameDB.Values);
            res.Sort(com);
            return res;
        }

        private void OnApplicationQuit()
        {
            SaveConfig();
        }
    }

    /// <summary>
    /// Per-game settings written by protobuf-net through the ProtoMember members and by Unity
    /// serialization. Under Unity serialization the private texture is not a field, so cover art
    /// travels as a separate image file.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class GameConfig : ISerializationCallbackReceiver
    {
        const string delimiter = "_3dsen_";
        [ProtoMember(1)]
        public string id;
        [ProtoMember(2)]
        public string romPath;
        Texture2D tex;
        [ProtoMember(4)]
        public Texture2D Tex
        {
            get { return tex; }
            // A null value is ignored and the current texture is kept; a non-null value also gets
            // a sprite covering the whole texture with a centered pivot.
            set
            {
                if (value != null)
                {
                    tex = value;
                    sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
        }
        [ProtoMember(3)]
        public long lastTime;
        [SerializeField]
        public string title = string.Empty;
        string oldCoverArtPath;
        string coverArtPath;
        public Sprite sprite { get; set; }
        /// <summary>
        /// True when the cover art was replaced and the PNG on disk is out of date.
        /// </summary>
        bool coverArtChanged;

        public GameConfig()
        {
            coverArtChanged = false;
        }

        public GameConfig(Game game)
        {
            id = game.Id;
            romPath = string.Empty;
            title = game.profile.Title;
            coverArtChanged = false;
        }

        public string OldCoverArtPath 
        { 
            get
            {
                // The result is cached once found. For an id with no profile it stays null, and
                // the lookup repeats on each read.
                if (oldCoverArtPath == null)
                {
                    // An unknown id (its profile file is gone) leaves the path null, like CoverArtPath.
                    GameDB.Ins.Profiles.TryGetValue(id, out var profile);
                    if (profile != null)
                    {
                        // The name is profile title, delimiter, profile id and extension, with
                        // every character that is invalid in a file name replaced by '_'. A title
                        // "A/B" with id "x1" becomes "A_B_3dsen_x1.jpg".
                        StringBuilder sb = new StringBuilder(profile.Id);
                        sb.Insert(0, delimiter);
                        sb.Insert(0, profile.Title);
                        sb.Append(".jpg");
                        foreach (var c in System.IO.Path.GetInvalidFileNameChars())
                        {
                            sb = sb.Replace(c, '_');
                        }
                        oldCoverArtPath = System.IO.Path.Combine(GameDB.CoverArtFullPath, sb.ToString());
                    }
                }
                return oldCoverArtPath;                
            }
        }

        public string CoverArtPath
        {
            get
            {
                if (coverArtPath == null)
                {
                    IProfile profile;
                    if (GameDB.Ins.Profiles.TryGetValue(id, out profile))
                    {
                        // Same name as OldCoverArtPath but with .png. It uses the profile title,
                        // so renaming a game in its config does not move its cover art.
                        StringBuilder sb = new StringBuilder(profile.Id);
                        sb.Insert(0, delimiter);
                        sb.Insert(0, profile.Title);
                        sb.Append(".png");
                        foreach (var c in System.IO.Path.GetInvalidFileNameChars())
                        {
                            sb = sb.Replace(c, '_');
                        }
                        coverArtPath = System.IO.Path.Combine(GameDB.CoverArtFullPath, sb.ToString());
                    }
                }
                return coverArtPath;
            }
        }

        void SaveCoverArt()
        {
            // The PNG is written first, because Apply with makeNoLongerReadable frees the CPU
            // copy, and the texture can then no longer be encoded.
            byte[] val = tex.EncodeToPNG();
            System.IO.File.WriteAllBytes(CoverArtPath, val);
            tex.Apply(false, true);
            coverArtChanged = false;
        }

        public void OnBeforeSerialize()
        {
            if (tex != null)
            {
                // A missing file is written even when nothing changed, which also turns art loaded
                // from the old JPG name into a PNG.
                if (coverArtChanged || !File.Exists(CoverArtPath))
                {
                    SaveCoverArt();
                }
            }
        }

        public void OnAfterDeserialize()
        {
            // Every config loads into the one shared BackTexture. AssignGraphic then copies it
            // into the config's own texture, so the next config can reuse it.
            Texture2D new_tex = GameDB.BackTexture;
            string path;
            // The PNG name is preferred and the JPG name is the fallback. When neither file
            // exists, no art is loaded and the sprite stays null, so Game shows a placeholder.
            path = File.Exists(CoverArtPath)?CoverArtPath:OldCoverArtPath;

            if (System.IO.File.Exists(path))
            {
                try
                {
                    byte[] val = System.IO.File.ReadAllBytes(path);
                    if(val!=null)
                        new_tex.LoadImage(val);
                    // changed is false, so loading does not write the file again.
                    AssignGraphic(new_tex, false);
                }
                catch (Exception)
                {
                    Debug.Log("Error loading cover art");
                }                
            }

            // The JPG is deleted after its pixels have been copied into tex.
            if (File.Exists(OldCoverArtPath))
                File.Delete(OldCoverArtPath);
        }

        Texture2D Resize(Texture2D source, Texture2D dest)
        {
            // The GPU does the scaling: it blits source into a temporary render texture of dest's
            // size, and those pixels are read back into dest.
            RenderTexture temp = new RenderTexture(dest.width, dest.height, 1);
            RenderTexture.active = temp;
            Graphics.Blit(source, temp);
            dest.ReadPixels(new Rect(0, 0, dest.width, dest.height), 0, 0);
            dest.Apply();
            RenderTexture.active = null;
            temp.Release();
            return dest;
        }

        public void AssignGraphic(Texture2D newTex, bool changed = true)
        {
            // Scales the image to fit within 256 by 192 while keeping its aspect. A 512x512 image
            // gives max(2, 2.67) = 2.67 and becomes 192x192; 128x96 gives 0.5 and is enlarged to
            // 256x192. The result is RGB24, so alpha is dropped.
            float aspect = Mathf.Max(newTex.width / 256.0f, newTex.height / 192.0f);
            tex = new Texture2D((int)(newTex.width / aspect), (int)(newTex.height / aspect), TextureFormat.RGB24, false);
            Resize(newTex, tex);
            sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            // A changed graphic is saved at once, while loaded art waits for OnBeforeSerialize.
            coverArtChanged = changed;
            if (coverArtChanged)
            {
                SaveCoverArt();
            }
        }
    }

    /// <summary>
    /// A catalog entry pairing a profile with its config. Most properties read config, so it must
    /// be set before use, as GameDB.AddGame does.
    /// </summary>
    public class Game : IItem
    {

        const string Profile2D = "2D Mode";
        public IProfile profile;
        public GameConfig config;

        public bool Is2D { get; }

        public Game(IProfile p)
        {
            profile = p;
            // A profile titled exactly "2D Mode" marks the 2D entry, which keeps that fixed title
            // and uses the 2D placeholder.
            Is2D = p.Title.Equals(Profile2D);
        }

        public string Id => profile.Id;

        public string Title => Is2D ? Profile2D : config.title;

        public byte[] Data => profile.Data;

        public Sprite Graphic { get
            {
                if (config.sprite != null)
                    return config.sprite;
                else if (!Is2D)
                    return GameDB.Ins.placeHolder3D;
                else
                    return GameDB.Ins.placeHolder2D;
            } 
        }

        public void AssignGraphic(Texture2D newTex)
        {
            config.AssignGraphic(newTex);
        }

        public void Remove()
        {
            if (IsRemoveable)
                GameDB.Ins.Remove(this);
        }

        /// <summary>
        /// Unlike lastTime, this property tolerates a missing config and then reads as empty.
        /// </summary>
        public string romPath { 
            get
            {
                return config == null? string.Empty : config.romPath;
            }
            set
            {
                if (config != null) config.romPath = value;
            }
        }
        /// <summary>
        /// True when no ROM path has been set.
        /// </summary>
        public bool isEmpty => romPath.Equals(string.Empty);

        public long lastTime
        {
            get
            {
                return config.lastTime;
            }
            set
            {
                config.lastTime = value;
            }
        }

        public bool IsBuiltIn => profile.IsBuiltIn;
        /// <summary>
        /// Only games that are not built in are removable, and GameDB.Remove relies on their
        /// profile being a CustomProfile.
        /// </summary>
        public bool IsRemoveable => !IsBuiltIn;
    }

    /// <summary>
    /// Actions follow Gamepads.ActionNames, so DefKeys must hold at least 19 entries for the
    /// indices used in Process.
    /// </summary>
    public abstract class Pad : PlayerActionSet, INespad3D
    {
        /// <summary>
        /// Any input, analog ones included, counts as pressed only above 0.34.
        /// </summary>
        public const float bound = 0.34f;
        public PlayerTwoAxisAction Move;
        public PlayerTwoAxisAction Rot;
        public PlayerAction[] actions = new PlayerAction[Gamepads.DefKeys.Length];
        protected string[] bindingText = new string[Gamepads.DefKeys.Length];

        int state;
        protected string id;

        public Pad() : base()
        {
            Device = InputDevice.Null;
            for (int i = 0; i < actions.Length; i++)
            {
                actions[i] = CreatePlayerAction(Gamepads.ActionNames[i]);
                actions[i].StateThreshold = bound;
            }
            // InControl takes the actions as negative X, positive X, negative Y, positive Y, so
            // actions 0, 1, 3 and 2 serve as left, right, down and up. Rot does the same with
            // actions 8 to 11.
            Move = CreateTwoAxisPlayerAction(actions[0], actions[1], actions[3], actions[2]);
            Move.StateThreshold = bound;
            Rot = CreateTwoAxisPlayerAction(actions[8], actions[9], actions[11], actions[10]);
            Rot.StateThreshold = bound;
            State = 0;
        }

        public void Process()
        {
            // The bits are built in a local and stored once, so readers never see a half-built
            // mask. For example, Up together with action 4 gives 0x10 | 0x01 = 0x11.
            int s = 0;
            if (Move.Up.IsPressed) s |= 0x00010;
            if (Move.Down.IsPressed) s |= 0x00020;
            if (Move.Left.IsPressed) s |= 0x00040;
            if (Move.Right.IsPressed) s |= 0x00080;
            if (actions[4].IsPressed) s |= 0x00001;
            if (actions[5].IsPressed) s |= 0x00002;
            if (actions[6].IsPressed) s |= 0x00004;
            if (actions[7].IsPressed) s |= 0x00008;
            if (actions[12].IsPressed) s |= 0x00100;
            if (actions[13].IsPressed) s |= 0x00200;
            if (Rot.Left.IsPressed) s |= 0x00400;
            if (Rot.Right.IsPressed) s |= 0x00800;
            if (Rot.Up.IsPressed) s |= 0x01000;
            if (Rot.Down.IsPressed) s |= 0x02000;
            if (actions[14].IsPressed) s |= 0x04000;
            if (actions[15].IsPressed) s |= 0x08000;
            if (actions[16].IsPressed) s |= 0x10000;
            if (actions[17].IsPressed) s |= 0x20000;
            if (actions[18].IsPressed) s |= 0x40000;
            State = s;
        }

        public int State
        {
            // Interlocked is used so another thread reads a whole mask while Process writes it; the
            // read compares with 0 and so never writes back an older mask.
            get { return System.Threading.Interlocked.CompareExchange(ref state, 0, 0); }
            private set { System.Threading.Interlocked.Exchange(ref state, value); }
        }

        public bool Pressed(NesButton button)
        {
            // The button's value is used as a mask, and the result is true if any of its bits is
            // set.
            return (State & (int)button) != 0;
        }

        public string[] GetBindingTexts()
        {
            // With no device the array is returned unchanged. The same array is reused on every
            // call, so callers see later updates.
            if (Device != null)
            {
                for (int i = 0; i < actions.Length; i++)
                {
                    bindingText[i] = string.Empty;
                    foreach (var item in actions[i].Bindings)
                    {
                        // The XOR picks the binding kind that suits the device: a known device
                        // takes the first key or device binding, an unknown device the first
                        // binding of any other kind. An action with no match shows an empty
                        // string.
                        if (Device.IsKnown ^ (item.BindingSourceType != BindingSourceType.KeyBindingSource && item.BindingSourceType != BindingSourceType.DeviceBindingSource))
                        {
                            bindingText[i] = item.Name;
                            break;
                        }
                    }
                }
            }
            return bindingText;
        }

        public void ClearBinding()
        {
            foreach (var item in actions)
            {
                item.ClearBindings();
            }
        }

        protected void OnChanged(PlayerAction action, BindingSource source)
        {
            // The set's saved bindings are stored under the device's Meta, so each device type
            // keeps its own layout.
            Gamepads.configs[Device.Meta] = Save();
        }
    }
}
