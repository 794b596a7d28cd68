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
    /// Exposes ZLayer to Lua, including COUNT, which is published and accepted the same way as any
    /// other value.
    /// </summary>
    public class DalvaRenEngine3DZLayerWrap
    {
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Utils.BeginObjectRegister(typeof(DalvaRen.Engine3D.ZLayer), L, translator, 0, 0, 0, 0, -1);
            Utils.EndObjectRegister(typeof(DalvaRen.Engine3D.ZLayer), L, translator, null, null,
                null, null, null);
            // The 8 covers the seven names plus __CastFrom.
            Utils.BeginClassRegister(typeof(DalvaRen.Engine3D.ZLayer), L, null, 8, 0, 0);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "UNIDENTIFIED", DalvaRen.Engine3D.ZLayer.UNIDENTIFIED);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "UI", DalvaRen.Engine3D.ZLayer.UI);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "L1", DalvaRen.Engine3D.ZLayer.L1);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "L2", DalvaRen.Engine3D.ZLayer.L2);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "L3", DalvaRen.Engine3D.ZLayer.L3);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "L4", DalvaRen.Engine3D.ZLayer.L4);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "COUNT", DalvaRen.Engine3D.ZLayer.COUNT);
            
			Utils.RegisterFunc(L, Utils.CLS_IDX, "__CastFrom", __CastFrom);
            Utils.EndClassRegister(typeof(DalvaRen.Engine3D.ZLayer), L, translator);
        }

        /// <summary>
        /// Converts a number or an exact name at slot 1 into a ZLayer. Names are case-sensitive, so
        /// "ui" raises a Lua error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                // The integer is cast unchecked. Values past COUNT are accepted.
                ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, (DalvaRen.Engine3D.ZLayer)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                if (LuaAPI.xlua_is_eq_str(L, 1, "UNIDENTIFIED"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, DalvaRen.Engine3D.ZLayer.UNIDENTIFIED);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "UI"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, DalvaRen.Engine3D.ZLayer.UI);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "L1"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, DalvaRen.Engine3D.ZLayer.L1);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "L2"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, DalvaRen.Engine3D.ZLayer.L2);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "L3"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, DalvaRen.Engine3D.ZLayer.L3);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "L4"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, DalvaRen.Engine3D.ZLayer.L4);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "COUNT"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, DalvaRen.Engine3D.ZLayer.COUNT);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for " + typeof(DalvaRen.Engine3D.ZLayer) + "!");
                }
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for " + typeof(DalvaRen.Engine3D.ZLayer) + "! Expect number or string, got + " + lua_type);
            }

            return 1;
        }
    }
}
