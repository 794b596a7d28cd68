// Stand-in for XLua's LuaEnv, LuaTable, LuaFunction and LuaException, over NLua (Lua 5.4 through KeraLua).
// Scripts reach C# as in XLua: CS.Namespace.Type (nested types, constructors by call, enums with __CastFrom) and typeof.
// One lua_State is shared by every thread, so each entry into Lua holds the env's lock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace XLua
{
    public class LuaException : Exception
    {
        public LuaException(string message, Exception inner = null) : base(message, inner)
        {
        }

        /// <summary>
        /// Folds the inner exception's text into the message and keeps the NLua exception as
        /// InnerException; e.g. "boom" with an inner "bad cast" becomes "boom: bad cast".
        /// </summary>
        internal static LuaException From(NLua.Exceptions.LuaException e)
        {
            return new LuaException(e.InnerException != null ? e.Message + ": " + e.InnerException.Message : e.Message, e);
        }
    }

    public class LuaEnv : IDisposable
    {
        /// <summary>
        /// Reading CS.A.B tries class("A.B") and falls back to a deeper namespace node, and rawset
        /// caches either one. A class table passes reads, writes and calls to NLua's type proxy,
        /// answers __CastFrom with an enum converter, and tries name+'+'+key first so that nested
        /// types resolve. The weak-keyed proxies map lets typeof hand ctype the proxy rather than
        /// the wrapper table.
        /// </summary>
        const string Prelude = @"
local find, cast, import, loadasm, ctype = __cs_find, __cs_cast, luanet.import_type, luanet.load_assembly, luanet.ctype
__cs_find, __cs_cast = nil, nil
local proxies, class = setmetatable({}, {__mode = 'k'})
local function node(path)
    return setmetatable({}, {__index = function(t, k)
        local name = path and (path .. '.' .. k) or k
        local v = class(name) or node(name)
        rawset(t, k, v)
        return v
    end})
end
class = function(name)
    local asm = find(name)
    if not asm then return nil end
    loadasm(asm)
    local p = import(name)
    local c = {}
    proxies[c] = p
    return setmetatable(c, {
        __index = function(t, k)
            if k == '__CastFrom' then
                return function(v)
                    local r, e = cast(name, v)
                    if e then error(e, 2) end
                    return r
                end
            end
            local n = class(name .. '+' .. k)
            if n then rawset(t, k, n) return n end
            return p[k]
        end,
        __newindex = function(t, k, v) p[k] = v end,
        __call = function(t, ...) return p(...) end,
        __tostring = function() return tostring(p) end})
end
CS = node(nil)
function typeof(c) return ctype(proxies[c] or c) end
";
        /// <summary>
        /// Shared by every env and thread, hence its own lock; it maps a name to the type found, or
        /// to null for a nested name that was not found.
        /// </summary>
        static readonly Dictionary<string, Type> nested = new Dictionary<string, Type>();
        /// <summary>
        /// Every use of the lua_State, whether through this env or through its tables and
        /// functions, holds this lock.
        /// </summary>
        internal readonly object sync = new object();
        internal readonly NLua.Lua L;
        /// <summary>
        /// Read once, right after the prelude, so DoString with an env and SetMetaTable keep
        /// calling these functions even if a script later replaces the globals.
        /// </summary>
        readonly NLua.LuaFunction load;
        readonly NLua.LuaFunction setmetatable;

        public LuaTable Global { get; private set; }

        public LuaEnv()
        {
            L = new NLua.Lua();
            L.State.Encoding = System.Text.Encoding.UTF8;
            L.LoadCLRPackage();
            // Registered before the prelude runs, because the prelude copies both globals into
            // locals and then sets them to nil.
            L.RegisterFunction("__cs_find", typeof(LuaEnv).GetMethod(nameof(FindAssembly), BindingFlags.NonPublic | BindingFlags.Static));
            L.RegisterFunction("__cs_cast", typeof(LuaEnv).GetMethod(nameof(CastEnum), BindingFlags.NonPublic | BindingFlags.Static));
            L.DoString(Prelude, "xlua");
            load = (NLua.LuaFunction)L["load"];
            setmetatable = (NLua.LuaFunction)L["setmetatable"];
            Global = new LuaTable(this, (NLua.LuaTable)L["_G"]);
        }

        /// <summary>
        /// A cached null is an answer: TryGetValue succeeds and null comes back without a scan.
        /// Otherwise the first assembly that holds the name wins. A missing "A+B" is stored as
        /// null, while a missing "A.B" is not stored, so a later call searches again.
        /// </summary>
        static Type FindType(string name)
        {
            Type t;
            // Nested names cannot appear later; a dotted name may belong to an assembly loaded later, so only hits are kept.
            lock (nested)
            {
                if (nested.TryGetValue(name, out t))
                {
                    return t;
                }
            }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if ((t = a.GetType(name)) != null)
                {
                    break;
                }
            }
            if (t != null || name.Contains('+'))
            {
                lock (nested)
                {
                    nested[name] = t;
                }
            }
            return t;
        }

        /// <summary>
        /// Gives null for an unknown name, so class() in the prelude returns nil and node() treats
        /// the name as a namespace.
        /// </summary>
        static string FindAssembly(string name)
        {
            return FindType(name)?.Assembly.FullName;
        }

        /// <summary>
        /// Lua 5.4 integers arrive as long and floats as double, so __CastFrom(2) gives the member
        /// whose value is 2. A string must match a member name exactly, case included. On failure
        /// the method returns null with error set, and the prelude raises that error at level 2.
        /// </summary>
        static object CastEnum(string name, object v, out string error)
        {
            var t = FindType(name);
            error = null;
            if (!t.IsEnum)
            {
                error = t + " has no __CastFrom";
            }
            else if (v is long || v is double)
            {
                return Enum.ToObject(t, Convert.ToInt64(v));
            }
            else if (v is string s)
            {
                if (Enum.GetNames(t).Contains(s))
                {
                    return Enum.Parse(t, s);
                }
                error = "invalid string for " + t + "!";
            }
            else
            {
                error = "invalid lua type for " + t + "! Expect number or string, got " + (v == null ? "nil" : v.GetType().Name);
            }
            return null;
        }

        /// <summary>
        /// Without env the chunk runs in the globals. With env, Lua's load compiles the chunk as
        /// text only and makes env its _ENV; on a syntax error load returns nil and a message,
        /// which becomes a LuaException. The compiled function is released after its one call.
        /// </summary>
        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            lock (sync)
            {
                try
                {
                    if (env == null)
                    {
                        return Wrap(L.DoString(chunk, chunkName));
                    }
                    var r = load.Call(chunk, chunkName, "t", env.obj);
                    if (r[0] == null)
                    {
                        throw new LuaException((string)r[1]);
                    }
                    using (var f = (NLua.LuaFunction)r[0])
                    {
                        return Wrap(f.Call());
                    }
                }
                catch (NLua.Exceptions.LuaException e)
                {
                    throw LuaException.From(e);
                }
            }
        }

        public LuaTable NewTable()
        {
            lock (sync)
            {
                return (LuaTable)Wrap(L.DoString("return {}"))[0];
            }
        }

        public void Tick()
        {
            lock (sync)
            {
                L.DoString("collectgarbage('step')");
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                L.Dispose();
            }
        }

        internal void SetMetaTable(LuaTable t, LuaTable mt)
        {
            lock (sync)
            {
                setmetatable.Call(t.obj, mt.obj);
            }
        }

        /// <summary>
        /// A null result becomes an empty array. Tables and functions become LuaTable and
        /// LuaFunction, because object is not a delegate type; other values pass through as NLua
        /// gave them.
        /// </summary>
        internal object[] Wrap(object[] r)
        {
            return r == null ? new object[0] : r.Select(v => v is NLua.LuaTable || v is NLua.LuaFunction ? Cast(v, typeof(object)) : v).ToArray();
        }

        internal static object Unwrap(object v)
        {
            return v is LuaBase b ? b.obj : v;
        }

        /// <summary>
        /// nil gives the type's default, e.g. 0 for int. A function becomes a delegate when a
        /// delegate type is asked for and a LuaFunction otherwise, and a table is always a
        /// LuaTable. Other values come back unchanged if they already fit; otherwise a Lua integer
        /// 3 (long) becomes an int through ChangeType, an enum by its number, and int? through its
        /// underlying int.
        /// </summary>
        internal object Cast(object v, Type type)
        {
            if (v == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (v is NLua.LuaFunction f)
            {
                var fn = new LuaFunction(this, f);
                return typeof(Delegate).IsAssignableFrom(type) ? fn.MakeDelegate(type) : fn;
            }
            if (v is NLua.LuaTable t)
            {
                return new LuaTable(this, t);
            }
            if (type.IsInstanceOfType(v))
            {
                return v;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? Enum.ToObject(type, Convert.ToInt64(v)) : Convert.ChangeType(v, type);
        }
    }

    public abstract class LuaBase : IDisposable
    {
        internal readonly LuaEnv env;
        internal readonly NLua.LuaBase obj;

        internal LuaBase(LuaEnv env, NLua.LuaBase obj)
        {
            this.env = env;
            this.obj = obj;
        }

        public void Dispose()
        {
            obj.Dispose();
        }
    }

    public class LuaTable : LuaBase
    {
        internal LuaTable(LuaEnv env, NLua.LuaTable t) : base(env, t)
        {
        }

        public T Get<T>(string key)
        {
            return Get<string, T>(key);
        }

        /// <summary>
        /// The boxed key is looked up as a Lua value, and the result is converted by Cast while the
        /// env's lock is held.
        /// </summary>
        public TValue Get<TKey, TValue>(TKey key)
        {
            lock (env.sync)
            {
                return (TValue)env.Cast(((NLua.LuaTable)obj)[(object)key], typeof(TValue));
            }
        }

        /// <summary>
        /// Unwrap lets a LuaTable or LuaFunction be stored as the Lua value it wraps.
        /// </summary>
        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            lock (env.sync)
            {
                ((NLua.LuaTable)obj)[(object)key] = LuaEnv.Unwrap(value);
            }
        }

        public void SetMetaTable(LuaTable metaTable)
        {
            env.SetMetaTable(this, metaTable);
        }
    }

    public class LuaFunction : LuaBase
    {
        internal LuaFunction(LuaEnv env, NLua.LuaFunction f) : base(env, f)
        {
        }

        /// <summary>
        /// Arguments are unwrapped and results wrapped, and NLua errors are thrown again as this
        /// LuaException.
        /// </summary>
        public object[] Call(params object[] args)
        {
            lock (env.sync)
            {
                try
                {
                    return env.Wrap(((NLua.LuaFunction)obj).Call(args.Select(LuaEnv.Unwrap).ToArray()));
                }
                catch (NLua.Exceptions.LuaException e)
                {
                    throw LuaException.From(e);
                }
            }
        }

        /// <summary>
        /// T must be a delegate type, because MakeDelegate reads its Invoke method.
        /// </summary>
        public T Cast<T>()
        {
            return (T)(object)MakeDelegate(typeof(T));
        }

        /// <summary>
        /// Only the first Lua return value is used; when there is none, Cast turns null into the
        /// return type's default.
        /// </summary>
        internal object Invoke(object[] args, Type returnType)
        {
            var r = Call(args);
            return returnType == typeof(void) ? null : env.Cast(r.Length > 0 ? r[0] : null, returnType);
        }

        /// <summary>
        /// Compiles a lambda with the delegate's own parameters that boxes them into an object
        /// array and calls Invoke; for Func&lt;int,int&gt; it is (int a) =&gt; (int)Invoke(new
        /// object[] { a }, typeof(int)). For a void delegate the block drops Invoke's result.
        /// </summary>
        internal Delegate MakeDelegate(Type type)
        {
            var invoke = type.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression body = Expression.Call(Expression.Constant(this), typeof(LuaFunction).GetMethod(nameof(Invoke), BindingFlags.NonPublic | BindingFlags.Instance),
                Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))),
                Expression.Constant(invoke.ReturnType, typeof(Type)));
            body = invoke.ReturnType == typeof(void) ? Expression.Block(typeof(void), body) : Expression.Convert(body, invoke.ReturnType);
            return Expression.Lambda(type, body, ps).Compile();
        }
    }
}
