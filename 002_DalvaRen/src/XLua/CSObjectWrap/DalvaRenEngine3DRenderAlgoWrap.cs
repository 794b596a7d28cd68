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
    /// Exposes RenderAlgo to Lua as a table holding its named values, together with a __CastFrom
    /// converter.
    /// </summary>
    public class DalvaRenEngine3DRenderAlgoWrap
    {
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            // Enum values have no instance methods, fields or metamethods, so every object-side
            // count is zero.
            Utils.BeginObjectRegister(typeof(DalvaRen.Engine3D.RenderAlgo), L, translator, 0, 0, 0, 0, -1);
            Utils.EndObjectRegister(typeof(DalvaRen.Engine3D.RenderAlgo), L, translator, null, null,
                null, null, null);
            // The 4 reserves room for the three named values plus __CastFrom.
            Utils.BeginClassRegister(typeof(DalvaRen.Engine3D.RenderAlgo), L, null, 4, 0, 0);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "GREEDY", DalvaRen.Engine3D.RenderAlgo.GREEDY);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "MARCHING", DalvaRen.Engine3D.RenderAlgo.MARCHING);
            Utils.RegisterObject(L, translator, Utils.CLS_IDX, "GREEDY_MULTICOLOR", DalvaRen.Engine3D.RenderAlgo.GREEDY_MULTICOLOR);
            
			Utils.RegisterFunc(L, Utils.CLS_IDX, "__CastFrom", __CastFrom);
            Utils.EndClassRegister(typeof(DalvaRen.Engine3D.RenderAlgo), L, translator);
        }

        /// <summary>
        /// Converts the Lua value at stack slot 1 into a RenderAlgo. It accepts a number or one of
        /// the exact, case-sensitive names and returns one result.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                // Any integer is cast without a range check, so a number that matches no named
                // value still becomes a RenderAlgo.
                ObjectTranslator_Gen.PushDalvaRenEngine3DRenderAlgo(translator, L, (DalvaRen.Engine3D.RenderAlgo)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                if (LuaAPI.xlua_is_eq_str(L, 1, "GREEDY"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DRenderAlgo(translator, L, DalvaRen.Engine3D.RenderAlgo.GREEDY);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "MARCHING"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DRenderAlgo(translator, L, DalvaRen.Engine3D.RenderAlgo.MARCHING);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "GREEDY_MULTICOLOR"))
                {
                    ObjectTranslator_Gen.PushDalvaRenEngine3DRenderAlgo(translator, L, DalvaRen.Engine3D.RenderAlgo.GREEDY_MULTICOLOR);
                }
                else
                {
                    return LuaAPI.luaL_error(L, "invalid string for " + typeof(DalvaRen.Engine3D.RenderAlgo) + "!");
                }
            }
            else
            {
                // The message text contains a stray "+ " before the Lua type name.
                return LuaAPI.luaL_error(L, "invalid lua type for " + typeof(DalvaRen.Engine3D.RenderAlgo) + "! Expect number or string, got + " + lua_type);
            }

            return 1;
        }
    }
}
