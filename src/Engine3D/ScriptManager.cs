using System;
using System.Collections.Generic;
using XLua;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Holds the scripts of the current 3D profile and the Lua state they share. Lua is entered
    /// from the main thread (console, UI) and the emulation thread (RunInputProcess), one at a time.
    /// </summary>
    public class ScriptManager
    {
        public const int DataSize = 256;
        public static ScriptManager Ins { get; } = new ScriptManager();

        internal readonly object sync = new object();
        private readonly List<Script> scripts = new List<Script>();
        private float[] data = new float[DataSize];
        private LuaEnv env;
        private LuaTable envMeta;

        public List<Script> Scripts => scripts;
        public int Count => scripts.Count;

        /// <summary>
        /// Free data of the scripts, kept in save states; a state without it gives zeroed data.
        /// </summary>
        public float[] Data
        {
            get { return data; }
            set { data = value ?? new float[DataSize]; }
        }

        internal LuaEnv Env
        {
            get
            {
                if (env == null)
                {
                    env = new LuaEnv();
                    env.Global.Set("__output", (Action<string>)Script.Output);
                    env.Global.Set("clear", (Action)Script.Clear);
                    env.DoString("local out = __output __output = nil function print(...) local t = table.pack(...) for i = 1, t.n do t[i] = tostring(t[i]) end out(table.concat(t, '\\t')) end", "print");
                    envMeta = env.NewTable();
                    envMeta.Set("__index", env.Global);
                }
                return env;
            }
        }

        internal LuaTable NewEnv()
        {
            var t = Env.NewTable();
            t.SetMetaTable(envMeta);
            return t;
        }

        public Script GetScript(string name)
        {
            lock (sync)
            {
                return scripts.Find(s => s.name == name);
            }
        }

        public Script GetScript(int index)
        {
            return scripts[index];
        }

        public Script CreateNewScript(string name, string code, string tags, bool enable)
        {
            var script = new Script { name = name, Source = code, TagStr = tags, enable = enable };
            Add(script);
            return script;
        }

        /// <summary>
        /// Adds a script, replacing the one of the same name.
        /// </summary>
        public void Add(Script script)
        {
            lock (sync)
            {
                var old = GetScript(script.name);
                if (old != null)
                {
                    Delete(old);
                }
                scripts.Add(script);
            }
        }

        public void Delete(Script script)
        {
            lock (sync)
            {
                script.Stop();
                scripts.Remove(script);
            }
        }

        /// <summary>
        /// Drops every script and the script data, when the profile they belong to is dropped.
        /// </summary>
        public void Clear()
        {
            lock (sync)
            {
                foreach (var s in scripts)
                {
                    s.Stop();
                }
                scripts.Clear();
                data = new float[DataSize];
            }
        }

        /// <summary>
        /// Called when a profile has been loaded: orders the scripts by name and starts those not
        /// started yet.
        /// </summary>
        public void Sort()
        {
            lock (sync)
            {
                scripts.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
                foreach (var s in scripts.ToArray())
                {
                    if (s.enable && !s.Started)
                    {
                        s.RunStart();
                    }
                }
            }
        }

        /// <summary>
        /// The scripted pad's buttons: the NesButton masks of every enabled script's input(pad).
        /// </summary>
        public int RunInputProcess(int pad)
        {
            int state = 0;
            lock (sync)
            {
                foreach (var s in scripts.ToArray())
                {
                    state |= s.RunInput(pad);
                }
            }
            return state;
        }
    }
}
