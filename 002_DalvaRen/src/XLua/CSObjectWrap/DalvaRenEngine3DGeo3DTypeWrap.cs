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
    /// Exposes Geo3DType to Lua. Note that "Default" is mixed case while the other names are upper
    /// case.
    /// </summary>
    public class DalvaRenEngine3DGeo3DTypeWrap
    {
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Utils.BeginObjectRegister(typeof(DalvaRen.Engine3D.Geo3DType), L, translator, 0, 0, 0, 0, -1);
            Utils.EndObjectRegister(typeof(DalvaRen.Engine3D.Geo3DType), L, translator, null, null,
                null, null, null);
            // The 7 covers the six names plus __CastFrom.
            Utils.BeginClassRegister(typeof(DalvaRen.Engine3D.Geo3DType), L, null, 7, 0, 0);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "Default", DalvaRen.Engine3D.Geo3DType.Default);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "HCYLINDER", DalvaRen.Engine3D.Geo3DType.HCYLINDER);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "VCYLINDER", DalvaRen.Engine3D.Geo3DType.VCYLINDER);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "CUBE", DalvaRen.Engine3D.Geo3DType.CUBE);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "HALFHCYLINDER", DalvaRen.Engine3D.Geo3DType.HALFHCYLINDER);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "HALFVCYLINDER", DalvaRen.Engine3D.Geo3DType.HALFVCYLINDER);
            
			Utils.RegisterFunc(L, Utils.CLS_IDX, "__CastFrom", __CastFrom);
            Utils.EndClassRegister(typeof(DalvaRen.Engine3D.Geo3DType), L, translator);
        }

        /// <summary>
        /// Converts a number or an exact name at slot 1 into a Geo3DType. Because the match is
        /// case-sensitive, "DEFAULT" raises a Lua error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                // The integer is cast unchecked, so out-of-range numbers pass through.
                ObjectTranslator_Gen.PushDalvaRenEngine3DGeo3DType(translator, L, (DalvaRen.Engine3D.Geo3DType)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                if (LuaAPI.xlua_is_eq_str(L, 1, "Default"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DGeo3DType(translator, L, DalvaRen.Engine3D.Geo3DType.Default);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "HCYLINDER"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DGeo3DType(translator, L, DalvaRen.Engine3D.Geo3DType.HCYLINDER);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "VCYLINDER"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DGeo3DType(translator, L, DalvaRen.Engine3D.Geo3DType.VCYLINDER);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "CUBE"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DGeo3DType(translator, L, DalvaRen.Engine3D.Geo3DType.CUBE);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "HALFHCYLINDER"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DGeo3DType(translator, L, DalvaRen.Engine3D.Geo3DType.HALFHCYLINDER);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "HALFVCYLINDER"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DGeo3DType(translator, L, DalvaRen.Engine3D.Geo3DType.HALFVCYLINDER);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for " + typeof(DalvaRen.Engine3D.Geo3DType) + "!");
                }
            }
            else
            {
                return LuaAPI.luaL_error(L, "invalid lua type for " + typeof(DalvaRen.Engine3D.Geo3DType) + "! Expect number or string, got + " + lua_type);
            }

            return 1;
        }
    }
}
