using System;
using XLua;
using UnityEngine;
using DalvaRen.Engine3D;
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;




namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Exposes Alignment to Lua, with COUNT published as an ordinary value.
    /// </summary>
    public class DalvaRenEngine3DAlignmentWrap
    {
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Utils.BeginObjectRegister(typeof(DalvaRen.Engine3D.Alignment), L, translator, 0, 0, 0, 0, -1);
            Utils.EndObjectRegister(typeof(DalvaRen.Engine3D.Alignment), L, translator, null, null,
                null, null, null);
            // The 5 covers the four names plus __CastFrom.
            Utils.BeginClassRegister(typeof(DalvaRen.Engine3D.Alignment), L, null, 5, 0, 0);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "FRONT", DalvaRen.Engine3D.Alignment.FRONT);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "CENTER", DalvaRen.Engine3D.Alignment.CENTER);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "BACK", DalvaRen.Engine3D.Alignment.BACK);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "COUNT", DalvaRen.Engine3D.Alignment.COUNT);
            
			Utils.RegisterFunc(L, Utils.CLS_IDX, "__CastFrom", __CastFrom);
            Utils.EndClassRegister(typeof(DalvaRen.Engine3D.Alignment), L, translator);
        }

        /// <summary>
        /// Converts a number or an exact, case-sensitive name at slot 1 into an Alignment. Any
        /// other Lua type raises a Lua error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                // Numbers are cast without validation, so Lua can produce values that have no
                // name.
                ObjectTranslator_Gen.PushDalvaRenEngine3DAlignment(translator, L, (DalvaRen.Engine3D.Alignment)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                if (LuaAPI.xlua_is_eq_str(L, 1, "FRONT"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DAlignment(translator, L, DalvaRen.Engine3D.Alignment.FRONT);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "CENTER"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DAlignment(translator, L, DalvaRen.Engine3D.Alignment.CENTER);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "BACK"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DAlignment(translator, L, DalvaRen.Engine3D.Alignment.BACK);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "COUNT"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DAlignment(translator, L, DalvaRen.Engine3D.Alignment.COUNT);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for " + typeof(DalvaRen.Engine3D.Alignment) + "!");
                }
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for " + typeof(DalvaRen.Engine3D.Alignment) + "! Expect number or string, got + " + lua_type);
            }

            return 1;
        }
    }
}
