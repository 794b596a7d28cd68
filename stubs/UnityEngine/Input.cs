// Stand-in for Unity's Input (keyboard and mouse) and Physics picking: one line of the player's input is read per frame.
// A line holds key names pressed together (KeyCode names such as `LeftControl S`, or Unity key names), `mouse X Y`,
// `scroll V`, `click NAME` / `rclick NAME` (pointer press on the object of that name, the rest of the line),
// `type TEXT` (typed text, the rest of the line). An empty line is a frame with no input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36,
        Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62,
        Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod = 266, KeypadDivide = 267,
        KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316,
        SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
        JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15,
        JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }

    public static class Input
    {
        static HashSet<KeyCode> s_Now = new HashSet<KeyCode>(), s_Prev = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        static Vector3 s_Mouse = new Vector3(640, 360, 0);
        /// <summary>Where the frame lines come from (the player sets Console.In, a test a StringReader). Null: no input.</summary>
        public static TextReader reader { get => s_Reader; set { s_Reader = value; endOfInput = false; } }
        static TextReader s_Reader;
        /// <summary>True once the reader has ended.</summary>
        public static bool endOfInput { get; private set; }
        /// <summary>The line read for this frame (null when none).</summary>
        public static string currentLine { get; private set; }
        /// <summary>Name of the object pressed by `click NAME` / `rclick NAME` this frame, else null (UI and physics picking report it).</summary>
        public static string pointerClick { get; private set; }
        /// <summary>The active object that this frame's click names, matched by its name as written (a `/` is part of the name),
        /// else by its path from the root (`Canvas/MainUI/...`) where two objects share a name.</summary>
        public static GameObject pointerObject => pointerClick == null ? null : GameObject.s_All.FirstOrDefault(g => Object.Alive(g) && g.name == pointerClick && g.activeInHierarchy)
            ?? (pointerClick.Contains('/') ? GameObject.Find(pointerClick) : null);
        /// <summary>Mouse button of the click this frame (0 for click, 1 for rclick).</summary>
        public static int pointerButton { get; private set; }
        /// <summary>Raised at the start of each frame that has a click, with the target name and the button.</summary>
        public static event Action<string, int> onPointerClick;
        public static string inputString { get; private set; } = "";
        public static Vector3 mousePosition => s_Mouse;
        public static bool anyKey => s_Now.Count > 0 || pointerClick != null;

        static KeyCode Click => pointerClick == null ? KeyCode.None : KeyCode.Mouse0 + pointerButton;
        /// <summary>A click's mouse button is held, goes down and comes up within its frame.</summary>
        public static bool GetKey(KeyCode key) => s_Now.Contains(key) || key == Click && key != KeyCode.None;
        public static bool GetKeyDown(KeyCode key) => s_Now.Contains(key) && !s_Prev.Contains(key) || key == Click && key != KeyCode.None;
        public static bool GetKeyUp(KeyCode key) => !s_Now.Contains(key) && s_Prev.Contains(key) || key == Click && key != KeyCode.None;
        public static bool GetKey(string name) => GetKey(ToKey(name));
        public static bool GetKeyDown(string name) => GetKeyDown(ToKey(name));
        public static bool GetKeyUp(string name) => GetKeyUp(ToKey(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1 : 0);
                case "vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1 : 0);
                default: return s_Axes.TryGetValue(name, out var v) ? v : 0f;
            }
        }

        /// <summary>KeyCode from a KeyCode name or a Unity key name ("a", "1", "left shift", "up", "[0]", "enter", "f5"...).</summary>
        public static KeyCode ToKey(string name)
        {
            if (Enum.TryParse(name, true, out KeyCode k) && !int.TryParse(name, out _)) return k;
            var n = name.ToLowerInvariant().Trim();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            switch (n)
            {
                case "up": return KeyCode.UpArrow; case "down": return KeyCode.DownArrow; case "left": return KeyCode.LeftArrow; case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift; case "right shift": return KeyCode.RightShift; case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl; case "left alt": return KeyCode.LeftAlt; case "right alt": return KeyCode.RightAlt;
                case "enter": case "return": return KeyCode.Return; case "esc": case "escape": return KeyCode.Escape; case "space": return KeyCode.Space;
                case "page up": return KeyCode.PageUp; case "page down": return KeyCode.PageDown; case "[+]": return KeyCode.KeypadPlus; case "[-]": return KeyCode.KeypadMinus;
                case "ctrl": return KeyCode.LeftControl; case "shift": return KeyCode.LeftShift; case "alt": return KeyCode.LeftAlt;
                case ".": return KeyCode.Period; case ",": return KeyCode.Comma; case "-": return KeyCode.Minus; case "=": return KeyCode.Equals; case "/": return KeyCode.Slash;
            }
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }

        internal static void BeginFrame()
        {
            s_Prev = s_Now; s_Now = new HashSet<KeyCode>();
            s_Axes.Remove("Mouse X"); s_Axes.Remove("Mouse Y"); s_Axes.Remove("Mouse ScrollWheel");
            pointerClick = null; pointerButton = 0; inputString = ""; currentLine = null;
            if (reader == null || endOfInput) return;
            var line = reader.ReadLine();
            if (line == null) { endOfInput = true; return; }
            Feed(line);
        }
        internal static void EndFrame() { }

        /// <summary>Applies one input line to the current frame (what BeginFrame does with the line it reads).</summary>
        public static void Feed(string line)
        {
            currentLine = line;
            var toks = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < toks.Length; i++)
            {
                var t = toks[i];
                string Rest() => string.Join(" ", toks.Skip(i + 1));
                switch (t.ToLowerInvariant())
                {
                    case "click": case "rclick":
                        pointerButton = t.Length == 5 ? 0 : 1; pointerClick = Rest();
                        onPointerClick?.Invoke(pointerClick, pointerButton);
                        return;
                    case "type": inputString = Rest(); return;
                    case "mouse":
                        if (i + 2 < toks.Length && float.TryParse(toks[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)
                            && float.TryParse(toks[i + 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y))
                        {
                            s_Axes["Mouse X"] = (x - s_Mouse.x) / 10f; s_Axes["Mouse Y"] = (y - s_Mouse.y) / 10f; s_Mouse = new Vector3(x, y, 0); i += 2;
                        }
                        continue;
                    case "scroll":
                        if (i + 1 < toks.Length && float.TryParse(toks[i + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s)) { s_Axes["Mouse ScrollWheel"] = s; i++; }
                        continue;
                }
                try { s_Now.Add(ToKey(t)); } catch (ArgumentException) { Debug.LogWarning("Unknown key in input line: " + t); }
            }
        }
        internal static void Reset() { s_Now.Clear(); s_Prev.Clear(); s_Axes.Clear(); reader = null; endOfInput = false; pointerClick = null; inputString = ""; currentLine = null; onPointerClick = null; s_Mouse = new Vector3(640, 360, 0); }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; set; }
        public Transform transform { get; set; }
    }

    /// <summary>No physics world: a ray hits only the object named by this frame's `click NAME` (when it is not a UI object).</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1, IgnoreRaycastLayer = 4;
        static bool Pick(Ray ray, int mask, out RaycastHit hit)
        {
            hit = default;
            var go = Input.pointerObject;
            if (go == null || go.transform is RectTransform || (mask & (1 << go.layer)) == 0) return false;
            var t = go.transform;
            hit = new RaycastHit { collider = go.GetComponent<Collider>(), transform = t, point = t.position, normal = -ray.direction, distance = Vector3.Distance(ray.origin, t.position) };
            return true;
        }
        public static bool Raycast(Ray ray) => Pick(ray, AllLayers, out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Pick(ray, AllLayers, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Pick(ray, AllLayers, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Pick(ray, layerMask, out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Pick(ray, layerMask, out var h) ? new[] { h } : new RaycastHit[0];
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => new RaycastHit[0];
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; }
}
