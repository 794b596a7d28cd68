// Stand-in for Unity's Time, Application, Debug, Screen, Cursor, QualitySettings, SystemInfo, LayerMask, PlayerPrefs and the
// inspector attributes: clocks advanced by PlayerLoopHost, paths from DALVAREN_DATA, the log to the console; nothing is shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();
        static double s_LastReal;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        internal static void Advance(float step)
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            float dt = step > 0 ? step : frameCount == 0 ? 0.0166667f : (float)(now - s_LastReal);
            s_LastReal = now;
            dt = Mathf.Min(dt, maximumDeltaTime);
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
            frameCount++;
        }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; s_LastReal = s_Clock.Elapsed.TotalSeconds; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        static string Root
        {
            get
            {
                var r = Environment.GetEnvironmentVariable("DALVAREN_DATA");
                r = Path.GetFullPath(string.IsNullOrEmpty(r) ? Path.Combine(Directory.GetCurrentDirectory(), "DalvaRenData") : r);
                Directory.CreateDirectory(r);
                return r;
            }
        }
        public static string dataPath { get { var p = Path.Combine(Root, "DalvaRen_Data"); Directory.CreateDirectory(p); return p; } }
        public static string persistentDataPath => Root;
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        public static event Func<bool> wantsToQuit;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string msg, string stack, LogType t) => logMessageReceived?.Invoke(msg, stack, t);
        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is ignored here because PlayerLoopHost.Quit takes none, while Unity hands
        /// it back as the process exit code on desktop players.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            PlayerLoopHost.Quit();
        }
        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        internal static void Reset() { wantsToQuit = null; logMessageReceived = null; targetFrameRate = -1; }
    }

    public static class Debug
    {
        /// <summary>When false, Log/LogWarning lines are not written (errors always are).</summary>
        public static bool logEnabled = true;
        static readonly object s_Lock = new object();
        static void Write(LogType t, string s)
        {
            // Listeners always get an empty stack trace here, unlike Unity, which passes the call
            // stack. They are also raised before the logEnabled check, so they still see lines
            // that are kept off the console.
            Application.RaiseLog(s, "", t);
            if (!logEnabled && (t == LogType.Log || t == LogType.Warning)) return;
            lock (s_Lock)
            {
                if (t == LogType.Log) Console.Out.WriteLine(s);
                else Console.Error.WriteLine((t == LogType.Warning ? "Warning: " : t == LogType.Exception ? "Exception: " : "Error: ") + s);
            }
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context is dropped. In Unity it selects that object when the entry is clicked in the
        /// editor console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Write(LogType.Exception, e.ToString());
        public static void LogException(Exception e, Object context) => LogException(e);
        /// <summary>
        /// Logs through LogError as LogType.Error, while Unity logs a failed Debug.Assert as
        /// LogType.Assert.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError(message); }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// The refresh rate is fixed at 60 and the size is whatever SetResolution last set,
        /// starting at 1280 x 720. Unity reports the display's actual mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        /// <summary>
        /// The refresh rate is ignored.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int refreshRate) => SetResolution(w, h, full);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int antiAliasing { get; set; }
        public static int maxQueuedFrames { get; set; } = 2;
        public static float shadowDistance { get; set; } = 150f;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
        static int s_Level = 5;
        /// <summary>
        /// Only stores the index, and no other QualitySettings value changes. Unity applies that
        /// level's settings.
        /// </summary>
        public static void SetQualityLevel(int index) => s_Level = index;
    }

    public static class SystemInfo
    {
        public static bool supportsInstancing => true;
        /// <summary>No GPU copies here (Graphics.CopyTexture keeps no pixels), so callers take their CPU path.</summary>
        public static UnityEngine.Rendering.CopyTextureSupport copyTextureSupport => UnityEngine.Rendering.CopyTextureSupport.None;
    }

    public struct LayerMask
    {
        static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>Built-in layers keep Unity's numbers; a project layer gets the next free number (8..31) the first time it is named.</summary>
        public static int NameToLayer(string layerName)
        {
            // Unlike Unity, which returns -1 for a name not set up in the project, an unknown name
            // claims a layer here. The empty entries hold slots 3, 6 and 7, so new names start at
            // 8, and -1 comes only once all 32 are taken.
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Names)
            {
                int i = s_Names.IndexOf(layerName);
                if (i >= 0) return i;
                if (s_Names.Count >= 32) return -1;
                s_Names.Add(layerName); return s_Names.Count - 1;
            }
        }
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public string oldName { get; } public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(message + " " + userMessage) { } }
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException("Value was False", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && !o) throw new AssertionException("Value was Null", message); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// Always "Main", unlike Unity, which gives the loaded scene's name.
        /// </summary>
        public string name => "Main";
    }
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void MemCpy(void* destination, void* source, long size) => Buffer.MemoryCopy(source, destination, size, size);
    }
}
