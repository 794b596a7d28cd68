// Stand-in for Unity's player loop: PlayerLoopHost runs frames (input line, Start, Update, coroutines, LateUpdate, OnRenderObject,
// end of frame, destroys) and the audio pump thread that pulls OnAudioFilterRead. Also Coroutine and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoopHost
    {
        internal class Timer { public string method; public float next, interval; }
        internal class Messages { public Action update, lateUpdate, renderObject; public Action<float[], int> audio; }
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> s_Destroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool inFrame;
        internal static bool quitRequested;
        /// <summary>Fixed frame step in seconds (0 = measured real time).</summary>
        public static float frameStep = 0f;
        /// <summary>Exceptions thrown by script messages and coroutines (logged as Unity does, and kept here for tests).</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();
        /// <summary>Raised with each audio buffer after the filters ran (the "speaker").</summary>
        public static event Action<float[], int> audioOutput;
        public static bool quitting => quitRequested;
        public static bool isRunning { get; private set; }
        /// <summary>Managed id of the thread that runs the frames (the main thread; set on first use and by each frame).</summary>
        public static int mainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;
        /// <summary>Raised on the main thread once per frame, after the input line is read and before Start/Update.</summary>
        public static event Action beforeUpdate;
        /// <summary>Raised on the main thread once per frame after LateUpdate/OnRenderObject, before the end-of-frame coroutines.</summary>
        public static event Action afterUpdate;

        internal static void Register(MonoBehaviour mb) { if (!mb.m_Registered) { mb.m_Registered = true; lock (s_Behaviours) s_Behaviours.Add(mb); } }
        internal static void Unregister(MonoBehaviour mb) { lock (s_Behaviours) s_Behaviours.Remove(mb); }
        internal static void QueueDestroy(Object o, float t) => s_Destroy.Add((o, Time.time + t));

        /// <summary>The instance method of that name (private ones too, base classes searched); argc >= 0 prefers that many parameters.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argc = -1)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name + argc), out var m)) return m;
                for (var t = type; t != null && m == null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                {
                    var all = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToList();
                    m = all.FirstOrDefault(x => argc < 0 || x.GetParameters().Length == argc) ?? all.FirstOrDefault();
                }
                return s_Methods[(type, name + argc)] = m;
            }
        }

        internal static object Send(object target, string name, object arg = null)
        {
            var m = FindMethod(target.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
        }
        internal static void Report(Exception e) { lock (exceptions) exceptions.Add(e); Debug.LogException(e); }
        static void Call(Action a) { try { a(); } catch (Exception e) { Report(e); } }

        static Messages Msg(MonoBehaviour mb)
        {
            if (mb.m_Msg != null) return mb.m_Msg;
            var r = new Messages();
            Action D(string n)
            {
                var m = FindMethod(mb.GetType(), n, 0);
                if (m == null || m.GetParameters().Length != 0) return null;
                return m.ReturnType == typeof(void) ? (Action)Delegate.CreateDelegate(typeof(Action), mb, m) : () => Send(mb, n);
            }
            r.update = D("Update"); r.lateUpdate = D("LateUpdate"); r.renderObject = D("OnRenderObject");
            var am = FindMethod(mb.GetType(), "OnAudioFilterRead", 2);
            if (am != null && am.GetParameters().Length == 2) r.audio = (Action<float[], int>)Delegate.CreateDelegate(typeof(Action<float[], int>), mb, am);
            return mb.m_Msg = r;
        }

        static MonoBehaviour[] Live() { lock (s_Behaviours) return s_Behaviours.ToArray(); }

        static void StartPending(MonoBehaviour mb)
        {
            if (mb.m_Started || !mb.isActiveAndEnabled) return;
            mb.m_Started = true;
            if (Send(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
        }

        static List<Behaviour> s_Deferred;
        internal static bool Defer(Behaviour b) { if (s_Deferred == null) return false; if (!s_Deferred.Contains(b)) s_Deferred.Add(b); return true; }
        /// <summary>Builds a scene: while build runs, Awake/OnEnable wait (so serialized fields can be set after AddComponent); then every
        /// component built that is active gets Awake and OnEnable in creation order, as Unity does when a scene loads. Start comes with the next frame.</summary>
        public static void LoadScene(Action build)
        {
            var outer = s_Deferred;
            s_Deferred = new List<Behaviour>();
            List<Behaviour> list;
            try { build(); }
            finally { list = s_Deferred; s_Deferred = outer; }
            foreach (var b in list) if (Object.Alive(b) && b.gameObject.activeInHierarchy) b.OnActivate();
        }

        /// <summary>Runs one frame: reads one input line, then Start, Update, coroutines, LateUpdate, OnRenderObject, end of frame.</summary>
        public static void RunFrame()
        {
            inFrame = true;
            try
            {
                Time.Advance(frameStep);
                mainThreadId = Thread.CurrentThread.ManagedThreadId;
                Input.BeginFrame();
                if (beforeUpdate != null) Call(beforeUpdate);
                foreach (var mb in Live()) StartPending(mb);
                foreach (var mb in Live())
                {
                    if (!mb.isActiveAndEnabled) continue;
                    StartPending(mb);
                    var u = Msg(mb).update; if (u != null) Call(u);
                }
                foreach (var mb in Live())
                {
                    if (!Object.Alive(mb) || !mb.gameObject.activeInHierarchy) continue;
                    foreach (var t in mb.m_Invokes.ToArray())
                    {
                        if (Time.time < t.next) continue;
                        if (t.interval >= 0) t.next += Mathf.Max(t.interval, 1e-4f); else mb.m_Invokes.Remove(t);
                        Send(mb, t.method);
                        if (!Object.Alive(mb)) break;
                    }
                }
                ResumeCoroutines(false);
                foreach (var mb in Live()) if (mb.isActiveAndEnabled && mb.m_Started) { var u = Msg(mb).lateUpdate; if (u != null) Call(u); }
                // OnRenderObject is sent once per frame and nothing is rendered, while Unity sends
                // it after each camera has rendered the scene.
                foreach (var mb in Live()) if (mb.isActiveAndEnabled) { var u = Msg(mb).renderObject; if (u != null) Call(u); }
                if (afterUpdate != null) Call(afterUpdate);
                ResumeCoroutines(true);
                Input.EndFrame();
                // Queued destroys run here, after LateUpdate and the end-of-frame coroutines,
                // while Unity carries them out after the Update loop and before rendering, so
                // ahead of WaitForEndOfFrame resumptions.
                var due = s_Destroy.Where(d => d.at <= Time.time).ToList();
                foreach (var d in due) s_Destroy.Remove(d);
                foreach (var d in due) Object.DestroyImmediate(d.obj);
            }
            finally { inFrame = false; }
        }

        internal static bool inEndOfFrame;
        static void ResumeCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (var mb in Live())
            {
                if (!Object.Alive(mb) || !mb.gameObject.activeInHierarchy) continue;
                foreach (var c in mb.m_Coroutines.ToArray()) if (c.Ready(endOfFrame)) c.Step();
            }
            inEndOfFrame = false;
        }

        /// <summary>Runs frames until Application.Quit (or keepGoing returns false), paced at Application.targetFrameRate (60 when unset).</summary>
        public static void Run(Func<bool> keepGoing = null, bool audio = true)
        {
            isRunning = true;
            if (audio) StartAudio();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            double next = 0;
            try
            {
                while (!quitRequested && (keepGoing == null || keepGoing()))
                {
                    RunFrame();
                    // Unity's default targetFrameRate of -1 lets desktop players run uncapped, but
                    // here any value of zero or less paces frames at 60.
                    int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                    next += 1000.0 / fps;
                    double wait = next - sw.Elapsed.TotalMilliseconds;
                    if (wait > 0) Thread.Sleep((int)wait); else if (wait < -250) next = sw.Elapsed.TotalMilliseconds;
                }
            }
            finally { StopAudio(); isRunning = false; }
            if (quitRequested) foreach (var go in GameObject.s_All.ToArray()) if (Object.Alive(go) && go.transform.parent is null) Object.DestroyImmediate(go);
        }

        internal static void Quit()
        {
            quitRequested = true;
            foreach (var mb in Live()) if (Object.Alive(mb)) Send(mb, "OnApplicationQuit");
        }

        /// <summary>Sends OnApplicationPause(paused) to every script.</summary>
        public static void Pause(bool paused) { foreach (var mb in Live()) if (mb.isActiveAndEnabled) Send(mb, "OnApplicationPause", paused); }

        /// <summary>Destroys every object and clears the loop state, the time, the input and the settings (for tests).</summary>
        public static void Reset()
        {
            StopAudio();
            foreach (var go in GameObject.s_All.ToArray()) if (Object.Alive(go) && go.transform.parent is null) Object.DestroyImmediate(go);
            GameObject.s_All.Clear();
            lock (ScriptableObject.s_All) ScriptableObject.s_All.Clear();
            lock (s_Behaviours) s_Behaviours.Clear();
            s_Destroy.Clear(); s_Deferred = null; lock (exceptions) exceptions.Clear();
            quitRequested = false; frameStep = 0f;
            Time.Reset(); Input.Reset(); Application.Reset(); Camera.s_Main = null;
        }

        // Audio pump --------------------------------------------------------------------------
        static Thread s_AudioThread;
        static volatile bool s_AudioRun;
        public static void StartAudio()
        {
            if (s_AudioThread != null) return;
            s_AudioRun = true;
            s_AudioThread = new Thread(() =>
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                double per = 1000.0 * AudioSettings.bufferLength / AudioSettings.outputSampleRate, next = 0;
                while (s_AudioRun)
                {
                    PumpAudio();
                    next += per;
                    double wait = next - sw.Elapsed.TotalMilliseconds;
                    if (wait > 0) Thread.Sleep((int)Math.Ceiling(wait)); else if (wait < -200) next = sw.Elapsed.TotalMilliseconds;
                }
            }) { IsBackground = true, Name = "Audio pump" };
            s_AudioThread.Start();
        }
        public static void StopAudio() { s_AudioRun = false; s_AudioThread?.Join(500); s_AudioThread = null; }

        /// <summary>Pulls one buffer (bufferLength frames, 2 channels) through every enabled OnAudioFilterRead and returns it.</summary>
        public static float[] PumpAudio()
        {
            var data = new float[AudioSettings.bufferLength * 2];
            // Every enabled MonoBehaviour with OnAudioFilterRead feeds the same stereo buffer in
            // registration order, while Unity calls it only on scripts on a GameObject with an
            // AudioSource or AudioListener, and passes the output's channel count rather than a
            // fixed 2.
            foreach (var mb in Live())
            {
                if (!mb.isActiveAndEnabled) continue;
                var a = Msg(mb).audio;
                if (a != null) Call(() => a(data, 2));
            }
            AudioSettings.s_Dsp += (double)AudioSettings.bufferLength / AudioSettings.outputSampleRate;
            audioOutput?.Invoke(data, 2);
            return data;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal string m_Method;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_Until;
        int m_Frame;
        bool m_FromEof;
        internal bool m_Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { m_Owner = owner; m_Root = root; m_Stack.Push(root); }

        internal void Stop() { m_Done = true; m_Owner.m_Coroutines.Remove(this); }
        internal bool Ready(bool endOfFrame)
        {
            if (m_Done) return false;
            bool later = Time.frameCount > m_Frame;
            if (!endOfFrame && !later) return false;
            switch (m_Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame && (later || !m_FromEof);
                case WaitForSeconds _: return !endOfFrame && Time.time >= m_Until;
                case Coroutine c: return !endOfFrame && c.m_Done;
                case IEnumerator cy: return !endOfFrame && !cy.MoveNext();
                default: return !endOfFrame;
            }
        }
        internal void Step()
        {
            m_Wait = null; m_Frame = Time.frameCount; m_FromEof = PlayerLoopHost.inEndOfFrame;
            while (!m_Done && m_Stack.Count > 0)
            {
                var e = m_Stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { PlayerLoopHost.Report(ex); Stop(); return; }
                if (m_Done) return;
                if (!more) { m_Stack.Pop(); continue; }
                var y = e.Current;
                if (y is WaitForSeconds w) { m_Wait = w; m_Until = Time.time + w.m_Seconds; return; }
                if (y is CustomYieldInstruction cy) { if (cy.keepWaiting) { m_Wait = cy; return; } continue; }
                if (y is IEnumerator inner) { m_Stack.Push(inner); continue; }
                if (y is Coroutine c) { if (!c.m_Done) { m_Wait = c; return; } continue; }
                m_Wait = y;
                return;
            }
            if (!m_Done) Stop();
        }
    }
}
