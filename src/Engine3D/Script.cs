using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using XLua;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// A Lua script of the 3D profile. Its source runs in an environment of its own that reads the
    /// globals (CS, print...); the functions it defines there are called by ScriptManager:
    /// start() when it starts, input(pad) for the scripted pad (returns a NesButton mask).
    /// </summary>
    [ProtoContract]
    public class Script
    {
        public static event Action<string> onNewOutput = delegate { };
        public static event Action<string> onNewInput = delegate { };
        public static event Action<string> onNewError = delegate { };
        public static event Action onClear = delegate { };

        [ProtoMember(1)]
        public string name = string.Empty;
        [ProtoMember(2)]
        public List<string> tags = new List<string>();
        private string source = string.Empty;
        private bool enabled = true;
        private LuaTable env;
        private Func<int, int> input;

        public bool error { get; private set; }
        internal bool Started => env != null;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string TagStr
        {
            get { return string.Join(",", tags); }
            set { tags = value.Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
        }

        [ProtoMember(3)]
        public string Source
        {
            get { return source; }
            set
            {
                source = value ?? string.Empty;
                Stop();
            }
        }

        // Always written, so a disabled script stays disabled.
        [ProtoMember(4, IsRequired = true)]
        public bool enable
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    Stop();
                }
                enabled = value;
            }
        }

        public void Delete()
        {
            ScriptManager.Ins.Delete(this);
        }

        /// <summary>
        /// Runs the source in a fresh environment, then its start(). A failure marks the script
        /// with error until it is started again.
        /// </summary>
        public void RunStart()
        {
            lock (ScriptManager.Ins.sync)
            {
                Stop();
                error = false;
                if (!enabled)
                {
                    return;
                }
                try
                {
                    env = ScriptManager.Ins.NewEnv();
                    ScriptManager.Ins.Env.DoString(source, name, env);
                    env.Get<Action>("start")?.Invoke();
                    input = env.Get<Func<int, int>>("input");
                }
                catch (Exception e)
                {
                    Fail(e);
                }
            }
        }

        internal int RunInput(int pad)
        {
            if (!enabled || error)
            {
                return 0;
            }
            if (env == null)
            {
                RunStart();
            }
            try
            {
                return input != null ? input(pad) : 0;
            }
            catch (Exception e)
            {
                Fail(e);
                return 0;
            }
        }

        internal void Stop()
        {
            env?.Dispose();
            env = null;
            input = null;
        }

        private void Fail(Exception e)
        {
            error = true;
            onNewError(name + ": " + e.Message);
        }

        [ProtoAfterDeserialization]
        private void AfterDeser()
        {
            ScriptManager.Ins.Add(this);
        }

        /// <summary>
        /// The console: runs a line in the global environment; its results and print() go to
        /// onNewOutput, its errors to onNewError.
        /// </summary>
        public static void DoString(string code)
        {
            onNewInput(code);
            lock (ScriptManager.Ins.sync)
            {
                try
                {
                    var results = ScriptManager.Ins.Env.DoString(code, "console");
                    if (results.Length > 0)
                    {
                        onNewOutput(string.Join("\t", results.Select(r => r == null ? "nil" : r.ToString())));
                    }
                }
                catch (Exception e)
                {
                    onNewError(e.Message);
                }
            }
        }

        internal static void Output(string text)
        {
            onNewOutput(text);
        }

        internal static void Clear()
        {
            onClear();
        }
    }
}
