using System;
using XLua;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using DalvaRen.Engine3D;
using RealStatePtr = System.IntPtr;




namespace XLua
{
    internal class InternalGlobals_Gen
    {
        /// <summary>
        /// Returns the generated hooks through out parameters. Both array delegates have to be
        /// assigned here, because an out parameter must be set before the method returns.
        /// </summary>
        static void Init(out Dictionary<Type, IEnumerable<MethodInfo>> extensionMethodMap, out TryArrayGet genTryArrayGetPtr, out TryArraySet genTryArraySetPtr) {
            // The registration initer is added before the translator initer, so they run in that
            // order whenever a LuaEnv is created.
            LuaEnv.AddIniter((luaenv, translator) => XLua.CSObjectWrap.XLua_Gen_Initer_Register__.Init(luaenv, translator));
            LuaEnv.AddIniter((luaenv, translator) => ObjectTranslator_Gen.Init(luaenv, translator));
            // This is left empty because no extension methods are exported to Lua.
            extensionMethodMap = new Dictionary<Type, IEnumerable<MethodInfo>>()
            {
            };
            genTryArrayGetPtr = StaticLuaCallbacks_Wrap.__tryArrayGet;
            genTryArraySetPtr = StaticLuaCallbacks_Wrap.__tryArraySet;
        }

        private delegate bool TryArrayGet(Type type, RealStatePtr L, ObjectTranslator translator, object obj, int index);
        private delegate bool TryArraySet(Type type, RealStatePtr L, ObjectTranslator translator, object obj, int array_idx, int obj_idx);
    }
}
