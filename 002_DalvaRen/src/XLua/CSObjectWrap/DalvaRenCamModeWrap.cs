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
    /// Exposes CamMode to Lua with its two named values, TPV and FPV.
    /// </summary>
    public class DalvaRenCamModeWrap
    {
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Utils.BeginObjectRegister(typeof(DalvaRen.CamMode), L, translator, 0, 0, 0, 0, -1);
            Utils.EndObjectRegister(typeof(DalvaRen.CamMode), L, translator, null, null,
                null, null, null);
            // The 3 covers TPV, FPV and __CastFrom.
            Utils.BeginClassRegister(typeof(DalvaRen.CamMode), L, null, 3, 0, 0);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "TPV", DalvaRen.CamMode.TPV);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "FPV", DalvaRen.CamMode.FPV);
            
			Utils.RegisterFunc(L, Utils.CLS_IDX, "__CastFrom", __CastFrom);
            Utils.EndClassRegister(typeof(DalvaRen.CamMode), L, translator);
        }

        /// <summary>
        /// Converts a number or the exact name "TPV" or "FPV" at slot 1 into a CamMode. Any other
        /// string or Lua type raises a Lua error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                // Any integer is accepted and cast unchecked, including values that match neither
                // named value.
                ObjectTranslator_Gen.PushDalvaRenCamMode(translator, L, (DalvaRen.CamMode)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                if (LuaAPI.xlua_is_eq_str(L, 1, "TPV"))
                {
                    ObjectTranslator_Gen.PushDalvaRenCamMode(translator, L, DalvaRen.CamMode.TPV);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "FPV"))
                {
                    ObjectTranslator_Gen.PushDalvaRenCamMode(translator, L, DalvaRen.CamMode.FPV);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for " + typeof(DalvaRen.CamMode) + "!");
                }
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for " + typeof(DalvaRen.CamMode) + "! Expect number or string, got + " + lua_type);
            }

            return 1;
        }
    }
}
