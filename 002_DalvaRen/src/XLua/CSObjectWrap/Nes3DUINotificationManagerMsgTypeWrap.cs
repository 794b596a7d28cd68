using System;
using XLua;
using UnityEngine;
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;


namespace XLua.CSObjectWrap
{
    public class Nes3DUINotificationManagerMsgTypeWrap 
    {
        public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			// The enum has no instance methods, fields or metatable entries, so both object
			// registration counts are zero.
			Utils.BeginObjectRegister(typeof(DalvaRen.UI.NotificationManager.MsgType), L, translator, 0, 0, 0, 0, -1);
			Utils.EndObjectRegister(typeof(DalvaRen.UI.NotificationManager.MsgType), L, translator, null, null, null, null, null);

		    Utils.BeginClassRegister(typeof(DalvaRen.UI.NotificationManager.MsgType), L, null, 4, 0, 0);
			
			
			// Index -4 names the class table set up by BeginClassRegister; each enum member
			// becomes a field there, and the 4 reserved slots cover these three plus __CastFrom.
			Utils.RegisterObject(L, translator, -4, "Normal", DalvaRen.UI.NotificationManager.MsgType.Normal);
            Utils.RegisterObject(L, translator, -4, "Warning", DalvaRen.UI.NotificationManager.MsgType.Warning);
            Utils.RegisterObject(L, translator, -4, "Error", DalvaRen.UI.NotificationManager.MsgType.Error);

			
			Utils.RegisterFunc(L, -4, "__CastFrom", __CastFrom);
            Utils.EndClassRegister(typeof(DalvaRen.UI.NotificationManager.MsgType), L, translator);
        }

        /// <summary>
        /// Lua calls this as a plain C function, so the attribute lets the runtime marshal it as an
        /// LuaCSFunction callback; it returns the count of values pushed, and luaL_error does not
        /// return normally.
        /// </summary>
        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            LuaTypes lua_type = LuaAPI.lua_type(L, 1);
            if (lua_type == LuaTypes.LUA_TNUMBER)
            {
                // A number is cast straight to the enum without a range check, so a value outside
                // Normal, Warning and Error still yields a MsgType.
                translator.PushNes3DUINotificationManagerMsgType(L, (DalvaRen.UI.NotificationManager.MsgType)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(lua_type == LuaTypes.LUA_TSTRING)
            {
                // String matching is exact and case-sensitive; "warning" falls through to the
                // error below.
                if(LuaAPI.xlua_is_eq_str(L, 1, "Normal"))
                    translator.PushNes3DUINotificationManagerMsgType(L, DalvaRen.UI.NotificationManager.MsgType.Normal);
                else if(LuaAPI.xlua_is_eq_str(L, 1, "Warning"))
                    translator.PushNes3DUINotificationManagerMsgType(L, DalvaRen.UI.NotificationManager.MsgType.Warning);
                else if(LuaAPI.xlua_is_eq_str(L, 1, "Error"))
                    translator.PushNes3DUINotificationManagerMsgType(L, DalvaRen.UI.NotificationManager.MsgType.Error);
                else
                    return LuaAPI.luaL_error(L, "invalid string for DalvaRen.UI.NotificationManager.MsgType!");
            }   
            else
                return LuaAPI.luaL_error(L, "invalid lua type for DalvaRen.UI.NotificationManager.MsgType! Expect number or string, got + " + lua_type);

            return 1;
        }
    }
}
