/*
 * Gathers keyboard, controller and extra pad input into per-player and combined button bit masks,
 * and keeps each player's key and controller bindings in one string dictionary that is saved to a
 * protobuf file. Gamepads, a single MonoBehaviour, owns two Player objects; each frame its Update
 * calls Process, which has each Player OR together its Gamepad, Keyboard and added pads, and then
 * ORs the players whose port is set to pad input. Awake loads the dictionary and the keyboard
 * bindings, while controller bindings load whenever a device is assigned to a player. Device
 * detach and active-device events assign or clear players' controllers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using InControl;
using System.IO;
using ProtoBuf;

namespace DalvaRen
{
    /// <summary>
    /// Keyboard bindings for one player; its entry in Gamepads.configs is keyed by id and holds the
    /// string returned by Save().
    /// </summary>
    public class Keyboard : Pad
    {
        private int index;

        public Keyboard(int _index)
        {
            index = _index;

            // These options are set on each action rather than on the set: keyboard keys only,
            // modifiers count as keys of their own, and at most one binding per type.
            var keyListenOptions = new BindingListenOptions()
            {
                IncludeKeys = true,
                IncludeControllers = false,
                IncludeUnknownControllers = false,
                IncludeNonStandardControls = true,
                AllowDuplicateBindingsPerSet = true,
                IncludeModifiersAsFirstClassKeys = true,
                IncludeMouseButtons = false,
                MaxAllowedBindingsPerType = 1,
            };

            foreach (var action in actions)
            {
                action.ListenOptions = keyListenOptions;
            }

            // For index 0 this gives "Keyboard0 Binding"; Gamepads.configs is keyed by it, so it
            // must stay stable for saved files to load.
            id = "Keyboard" + index + " Binding";
        }

        /// <summary>
        /// Loads stored bindings if an entry exists. With no entry it clears the bindings and gives
        /// default keys only to player 0, so player 1's keyboard starts unbound. The loop relies on
        /// actions being in ActionIdent order, which matches DefKeys index by index.
        /// </summary>
        public void LoadConfig()
        {
            if (Gamepads.configs.ContainsKey(id))
            {
                Load(Gamepads.configs[id]);
            }
            else
            {
                ClearBinding();
                if (index == 0)
                {
                    for (int i = 0; i < actions.Length; ++i)
                    {
                        actions[i].AddDefaultBinding(Gamepads.DefKeys[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Writes into the shared dictionary only; the file itself is written by
        /// Gamepads.SaveConfig.
        /// </summary>
        public void SaveConfig()
        {
            Gamepads.configs[id] = Save();
        }
    }

    /// <summary>
    /// Controller bindings for one player. Bindings are stored under the device's Meta, so two
    /// players using the same controller model share one entry, while the player's own id entry
    /// holds the Meta of its last device.
    /// </summary>
    public class Gamepad : Pad
    {
        private int index;

        public Gamepad(int _index)
        {
            index = _index;

            // Listen options for the whole set: controllers, including unknown ones, but no keys;
            // the callbacks only log.
            ListenOptions = new BindingListenOptions()
            {
                IncludeKeys = false,
                IncludeControllers = true,
                IncludeUnknownControllers = true,
                OnBindingAdded = delegate (PlayerAction action, BindingSource binding)
                {
                    Debug.Log("Binding added... " + binding.DeviceName + ": " + binding.Name);
                },
                IncludeNonStandardControls = true,
                AllowDuplicateBindingsPerSet = true,
                IncludeMouseButtons = false,
                UnsetDuplicateBindingsOnSet = false,
                MaxAllowedBindingsPerType = 1,
            };

            // Index 1 gives "Gamepad1 Binding"; LastGamepad reads this entry back.
            id = "Gamepad" + index + " Binding";

            ListenOptions.OnBindingAdded += delegate (PlayerAction action, BindingSource binding) { Debug.Log("Binding added... " + binding.DeviceName + ": " + binding.Name); };
            ListenOptions.OnBindingRejected += delegate (PlayerAction action, BindingSource binding, BindingSourceRejectionType reason) { Debug.Log("Binding rejected... " + reason); };
            ListenOptions.OnBindingEnded += delegate (PlayerAction action) { Debug.Log("Binding ended... "); };
        }

        /// <summary>
        /// Select and Start each get two sources (Back or View, Start or Menu), so either control
        /// name a controller reports will work. Returns this so calls can be chained.
        /// </summary>
        public Gamepad CreateDefaultBindings()
        {
            actions[(int)Gamepads.ActionIdent.Select].AddBinding(new DeviceBindingSource(InputControlType.Back));
            actions[(int)Gamepads.ActionIdent.Start].AddBinding(new DeviceBindingSource(InputControlType.Start));
            actions[(int)Gamepads.ActionIdent.Select].AddBinding(new DeviceBindingSource(InputControlType.View));
            actions[(int)Gamepads.ActionIdent.Start].AddBinding(new DeviceBindingSource(InputControlType.Menu));

            actions[(int)Gamepads.ActionIdent.A].AddBinding(new DeviceBindingSource(InputControlType.Action1));
            actions[(int)Gamepads.ActionIdent.B].AddBinding(new DeviceBindingSource(InputControlType.Action3));
            actions[(int)Gamepads.ActionIdent.RollBack].AddBinding(new DeviceBindingSource(InputControlType.Action4));
            actions[(int)Gamepads.ActionIdent.FastForward].AddBinding(new DeviceBindingSource(InputControlType.Action2));

            actions[(int)Gamepads.ActionIdent.RotLeft].AddBinding(new DeviceBindingSource(InputControlType.RightStickLeft));
            actions[(int)Gamepads.ActionIdent.RotRight].AddBinding(new DeviceBindingSource(InputControlType.RightStickRight));
            actions[(int)Gamepads.ActionIdent.RotDown].AddBinding(new DeviceBindingSource(InputControlType.RightStickDown));
            actions[(int)Gamepads.ActionIdent.RotUp].AddBinding(new DeviceBindingSource(InputControlType.RightStickUp));

            actions[(int)Gamepads.ActionIdent.Up].AddBinding(new DeviceBindingSource(InputControlType.DPadUp));
            actions[(int)Gamepads.ActionIdent.Down].AddBinding(new DeviceBindingSource(InputControlType.DPadDown));
            actions[(int)Gamepads.ActionIdent.Left].AddBinding(new DeviceBindingSource(InputControlType.DPadLeft));
            actions[(int)Gamepads.ActionIdent.Right].AddBinding(new DeviceBindingSource(InputControlType.DPadRight));

            actions[(int)Gamepads.ActionIdent.ZoomIn].AddBinding(new DeviceBindingSource(InputControlType.LeftTrigger));
            actions[(int)Gamepads.ActionIdent.ZoomOut].AddBinding(new DeviceBindingSource(InputControlType.RightTrigger));

            actions[(int)Gamepads.ActionIdent.Menu].AddBinding(new DeviceBindingSource(InputControlType.RightStickButton));

            return this;
        }

        /// <summary>
        /// With a device of Meta M for player 0, this sets configs[M] to the bindings and
        /// configs["Gamepad0 Binding"] to M. With no device, the id maps to an empty string, so
        /// LastGamepad then returns empty.
        /// </summary>
        public void SaveConfig()
        {
            if (Device != null && Device != InputDevice.Null)
            {
                Gamepads.configs[Device.Meta] = Save();
                Gamepads.configs[id] = Device.Meta;
            }
            else
            {
                Gamepads.configs[id] = string.Empty;
            }
        }

        /// <summary>
        /// Clears first, so with no device the set is left unbound. With a device it loads the
        /// entry for the device's Meta, or on first use creates defaults and records them in
        /// configs at once.
        /// </summary>
        public void Load()
        {
            ClearBinding();
            if (Device != null && Device != InputDevice.Null)
            {
                string bindings;
                if (Gamepads.configs.TryGetValue(Device.Meta, out bindings))
                {
                    Load(bindings);
                }
                else
                {
                    CreateDefaultBindings();
                    SaveConfig();
                }
            }
        }

        /// <summary>
        /// Returns the Meta of the device last saved for this player, or empty when none is stored;
        /// TryGetValue sets deviceMeta to null on a miss, hence the null check.
        /// </summary>
        public string LastGamepad()
        {
            string deviceMeta = string.Empty;
            Gamepads.configs.TryGetValue(id, out deviceMeta);
            if (deviceMeta == null)
            {
                deviceMeta = string.Empty;
            }
            return deviceMeta;
        }
    }

    /// <summary>
    /// Reports no input: State is always 0, Pressed is false for every button and Process does
    /// nothing.
    /// </summary>
    public class DefaultPad : INespad3D
    {
        public int State
        {
            get
            {
                return 0;
            }
        }

        public bool Pressed(NesButton button)
        {
            return false;
        }

        public void Process()
        {
        }
    }

    /// <summary>
    /// Control Gamepad and Keyboard as one player
    /// </summary>
    public class Player : INespad3D
    {
        private int index;
        private Gamepad gamepad;
        private Keyboard keyboard;
        /// <summary>
        /// Pads added at runtime; their states are ORed into this player's state each frame.
        /// </summary>
        private List<INespad3D> extGamepads;
        /// <summary>
        /// Backing field for State, accessed only through Interlocked calls.
        /// </summary>
        private int state;

        /// <summary>
        /// Ignores a pad that is already in the list, so no pad is processed twice in one frame.
        /// </summary>
        public void AddPad(INespad3D pad)
        {
            if (!extGamepads.Contains(pad))
            {
                extGamepads.Add(pad);
            }
        }

        public void RemovePad(INespad3D pad)
        {
            extGamepads.Remove(pad);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_index">Player index</param>
        public Player(int _index)
        {
            index = _index;
            gamepad = new Gamepad(index);
            keyboard = new Keyboard(index);
            extGamepads = new List<INespad3D>();
        }

        /// <summary>
        /// Assigns the first device whose Meta equals the one saved for this player. The exclude
        /// argument lets player 1 skip player 0's device: with two controllers of the same Meta,
        /// player 0 takes the first and player 1 the second.
        /// </summary>
        public void RestoreGamepad(InputDevice exclude = null)
        {
            string deviceMeta = gamepad.LastGamepad();
            UnityEngine.Debug.Log("Last gamepad: " + deviceMeta);
            foreach (var device in InputManager.Devices)
            {
                UnityEngine.Debug.Log("Device name: " + device.Meta);
                if (device != exclude && device.Meta.Equals(deviceMeta))
                {
                    UnityEngine.Debug.Log("Select the last gamepad " + device.Meta + "for player " + index);
                    Device = device;
                    break;
                }
            }
        }

        /// <summary>
        /// Process once a frame, both controller and keyboard
        /// </summary>
        public void Process()
        {
            // Sources are ORed together, so a button counts as pressed if any source holds it; the
            // shared field is written once at the end.
            int newState = 0;

            gamepad.Process();
            newState |= gamepad.State;

            keyboard.Process();
            newState |= keyboard.State;

            foreach (var pad in extGamepads)
            {
                pad.Process();
                newState |= pad.State;
            }

            State = newState;
        }

        public int State
        {
            get
            {
                // A compare-exchange with 0 reads it through an interlocked operation without
                // writing an older value back, so readers on other threads see the value the
                // frame loop wrote.
                return System.Threading.Interlocked.CompareExchange(ref state, 0, 0);
            }
            private set
            {
                System.Threading.Interlocked.Exchange(ref state, value);
            }
        }
        /// <summary>
        /// Determine whether a button was pressed for this player
        /// </summary>
        /// <param name="button"></param>
        /// <returns></returns>
        public bool Pressed(NesButton button)
        {
            // Each NesButton value is used as a bit mask against the combined state.
            return (State & (int)button) != 0;
        }

        /// <summary>
        /// Return the user-understandable string for a given input.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string[] GetBindingTexts(Gamepads.InputType type)
        {
            if (type == Gamepads.InputType.Keyboard)
            {
                return keyboard.GetBindingTexts();
            }
            else
            {
                return gamepad.GetBindingTexts();
            }
        }

        /// <summary>
        /// Setting null stores InputDevice.Null. Every set reloads that device's bindings and then
        /// raises onControllerChanged with this player's index, even when the device is unchanged.
        /// </summary>
        public InputDevice Device
        {
            get
            {
                return gamepad.Device;
            }
            set
            {
                value = value ?? InputDevice.Null;
                gamepad.Device = value;
                gamepad.Load();
                Gamepads.onControllerChanged(index);
            }
        }

        /// <summary>
        /// typeIndex 0 selects the keyboard and any other value the controller; the controller only
        /// listens when a device is assigned. The action's bindings are cleared first, so the
        /// captured input becomes its only binding.
        /// </summary>
        public void Listen(int typeIndex, int inputIndex)
        {
            Pad pad = (typeIndex == 0)
                ? (Pad)keyboard
                : gamepad;
            if (typeIndex == 0 || pad.Device != InputDevice.Null)
            {
                pad.actions[inputIndex].ClearBindings();
                pad.actions[inputIndex].ListenForBinding();
            }
        }

        public bool IsListeningForBinding
        {
            get
            {
                return gamepad.IsListeningForBinding || keyboard.IsListeningForBinding;
            }
        }

        /// <summary>
        /// Stops every listening action on both sets; actions that are not listening are left
        /// alone.
        /// </summary>
        public void StopListen()
        {
            foreach (var action in gamepad.actions)
            {
                if (action.IsListeningForBinding)
                {
                    action.StopListeningForBinding();
                }
            }
            foreach (var action in keyboard.actions)
            {
                if (action.IsListeningForBinding)
                {
                    action.StopListeningForBinding();
                }
            }
        }

        /// <summary>
        /// Only keyboard bindings load here; controller bindings load when Device is set.
        /// </summary>
        public void LoadConfig()
        {
            keyboard.LoadConfig();
        }

        /// <summary>
        /// Save setting.
        /// </summary>
        public void SaveConfig()
        {
            // The controller and keyboard entries both go into the same dictionary before Gamepads
            // writes the file.
            gamepad.SaveConfig();
            keyboard.SaveConfig();
        }
    }

    /// <summary>
    /// Singleton component (Ins is set in Awake) that owns both players and the combined state; its
    /// State uses the same Interlocked read and write as Player.State.
    /// </summary>
    public class Gamepads : MonoBehaviour, INespad3D
    {
        private int state;

        public int State
        {
            get
            {
                return System.Threading.Interlocked.CompareExchange(ref state, 0, 0);
            }
            private set
            {
                System.Threading.Interlocked.Exchange(ref state, value);
            }
        }

        /// <summary>
        /// Gamepad is not supported in VR to avoid confusion.
        /// </summary>
        static readonly List<string> NonSupportedDevices = new List<string>
        {
            "Oculus",
            "Vive",
            "Knuckles",
            "Spatial",
        };

        /// <summary>
        /// This order defines action indices: DefKeys, ActionNames and each set's actions are
        /// indexed by the cast value, e.g. (int)ActionIdent.Start is 7.
        /// </summary>
        public enum ActionIdent
        {
            Left,
            Right,
            Up,
            Down,
            A,
            B,
            Select,
            Start,
            RotLeft,
            RotRight,
            RotUp,
            RotDown,
            ZoomIn,
            ZoomOut,
            Menu,
            RollBack,
            FastForward,
            QuickSave,
            QuickLoad
        }

        public delegate int PostProcess(int input);

        public enum InputType
        {
            Keyboard,
            Controller,
        };

        /// <summary>
        /// One key per ActionIdent member, in the same order (19 entries for 19 members);
        /// Keyboard.LoadConfig adds DefKeys[i] to action i.
        /// </summary>
        public static readonly Key[] DefKeys =
        {
            Key.LeftArrow,
            Key.RightArrow,
            Key.UpArrow,
            Key.DownArrow,
            Key.X,
            Key.Z,
            Key.Space,
            Key.Return,
            Key.F5,//RotLeft
            Key.F6,//RotRight
            Key.F7,//RotUp
            Key.F8,//RotDown
            Key.F9,//ZoomIn
            Key.F10,//ZoomOut
            Key.Escape,//Menu
            Key.Comma,
            Key.Period,
            Key.None,
            Key.None,
        };

        public static Gamepads Ins
        {
            get; private set;
        }

        public IZapper Zapper
        {
            get; set;
        }

        /// <summary>
        /// Always two players, created in Awake; the indexer and the loops assume indices 0 and 1.
        /// </summary>
        Player[] players;
        // Action names for UI
        public static string[] ActionNames = new string[DefKeys.Length];

        const string filename = "input.cfg";
        string fullpath;

        /// <summary>
        /// Keys are set ids such as "Keyboard0 Binding" or device Meta strings; values are binding
        /// strings or Meta strings. Null until LoadConfig runs.
        /// </summary>
        public static Dictionary<string, string> configs;

        /// <summary>
        /// Starts as an empty lambda so Player can invoke it without a null check.
        /// </summary>
        public static System.Action<int> onControllerChanged = (int a)=> { };

        public Player this[int index]
        {
            get
            {
                return players[index];
            }
        }

        /// <summary>
        /// Players are created before LoadConfig runs, because LoadConfig loops over them. Reads
        /// Info.DataPath, so Info's Awake must have run first.
        /// </summary>
        void Awake()
        {
            Ins = this;

            for (int i = 0; i < DefKeys.Length; ++i)
            {
                ActionNames[i] = ((ActionIdent)i).ToString();
            }

            players = new Player[2];
            players[0] = new Player(0);
            players[1] = new Player(1);

            InputManager.OnDeviceDetached += OnDeviceDetached;
            InputManager.OnDeviceAttached += OnDeviceAttached;
            InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;

            fullpath = Path.Combine(Info.DataPath, filename);
            LoadConfig();
        }

        /// <summary>
        /// Runs after Awake; it waits half a second, then restores player 0 before player 1 so that
        /// player 1 can exclude player 0's device.
        /// </summary>
        IEnumerator Start()
        {
            yield return new WaitForSeconds(0.5f);
            players[0].RestoreGamepad(null);
            players[1].RestoreGamepad(players[0].Device);
        }

        void Update()
        {
            Process();
        }

        /// <summary>
        /// InputManager.Update is called here only when native input is enabled. Players are
        /// processed before the combined state is built from them.
        /// </summary>
        public void Process()
        {

            if (InControlManager.Instance.enableNativeInput)
            {
                InputManager.Update();
            }
            players[0].Process();
            players[1].Process();

            // This combined state only includes players whose port takes a pad (not the light gun).
            // It is built in a local first, so a reader never sees it half made.
            int s = 0;
            var setting = SettingManager.Ins;
            if (setting.GetInputType(0) == DalvaRen.InputType.Gamepad)
            {
                s |= players[0].State;
            }
            if (setting.GetInputType(1) == DalvaRen.InputType.Gamepad)
            {
                s |= players[1].State;
            }
            State = s;
        }

        public bool Pressed(NesButton b)
        {
            return (State & (int)b) > 0;
        }

        /// <summary>
        /// Players first write their entries into configs, then the whole dictionary overwrites the
        /// file; failures are logged and not rethrown.
        /// </summary>
        public void SaveConfig()
        {
            foreach (var player in players)
            {
                player.SaveConfig();
            }
            try
            {
                // Save settings
                using (var fs = new FileStream(fullpath, FileMode.Create))
                {
                    ProtoBuf.Serializer.Serialize<Dictionary<string, string>>(fs, configs);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// A missing or unreadable file gives an empty dictionary, so player 0's keyboard falls
        /// back to defaults and player 1's to none.
        /// </summary>
        public void LoadConfig()
        {
            try
            {
                using (var fs = new FileStream(fullpath, FileMode.Open))
                {
                    configs = ProtoBuf.Serializer.Deserialize<Dictionary<string, string>>(fs);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex.Message + "\n" + ex.StackTrace);
                configs = new Dictionary<string, string>();
            }
            foreach (var player in players)
            {
                player.LoadConfig();
            }
        }

        void OnApplicationQuit()
        {
            SaveConfig();
        }

        /// <summary>
        /// True while any action of either player is waiting for input.
        /// </summary>
        public bool IsListeningForBinding()
        {
            return players[0].IsListeningForBinding || players[1].IsListeningForBinding;
        }

        public void StopListen()
        {
            for (int i = 0; i < 2; ++i)
            {
                players[i].StopListen();
            }          
        }

        /// <summary>
        /// Stops any listen in progress on both players first, so only the requested action is left
        /// listening.
        /// </summary>
        public void Listen(int playerIndex, int typeIndex, int inputIndex)
        {
            StopListen();

            players[playerIndex].Listen(typeIndex, inputIndex);
        }

        public static bool IsNonVR(InputDevice device)
        {
            return !IsVR(device);
        }

        /// <summary>
        /// Substring match on Meta against the list; any Meta containing "Vive" counts as VR.
        /// </summary>
        public static bool IsVR(InputDevice device)
        {
            foreach (var item in NonSupportedDevices)
            {
                if (device.Meta.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Setting Null clears that player's controller bindings and raises onControllerChanged.
        /// </summary>
        void OnDeviceDetached(InputDevice inputDevice)
        {
            foreach (var player in players)
            {
                if (inputDevice == player.Device)
                {
                    player.Device = InputDevice.Null;
                }
            }
            
        }

        void OnDeviceAttached(InputDevice inputDevice)
        {
        }

        /// <summary>
        /// Acts only while at least one player has no controller. A non-VR controller that becomes
        /// active goes to player 0 if that player is free, else to player 1, but never to a player
        /// when the other already holds it. If player 0 holds A and player 1 has none, activating B
        /// gives B to player 1, and activating A again changes nothing.
        /// </summary>
        void OnActiveDeviceChanged(InputDevice active)
        {
            if (players[0].Device == InputDevice.Null || players[1].Device == InputDevice.Null)
            {
                if (active.DeviceClass == InputDeviceClass.Controller && IsNonVR(active))
                {
                    if (players[0].Device == InputDevice.Null && active != players[1].Device)
                    {
                        players[0].Device = active;
                    }
                    else if (players[1].Device == InputDevice.Null && active != players[0].Device)
                    {
                        players[1].Device = active;
                    }
                }
            }
        }

        /// <summary>
        /// For a pad port this returns the player's state masked to its low eight bits, so 0x1A5
        /// gives 0xA5; any other input type reads the Zapper's state with the same mask.
        /// </summary>
        public int GetInput(int index)
        {
            var setting = SettingManager.Ins;
            if (setting.GetInputType(index) == DalvaRen.InputType.Gamepad)
            {
                return players[index].State & 255;
            }
            else
            {
                return 255 & Zapper.State; 
            }
        }
    }
}
