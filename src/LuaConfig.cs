/*
 * Declares which types and delegate signatures xLua exposes between Lua scripts and C#. The lists
 * cover the 3D pattern, script and frame types, the settings, input and camera types, and the
 * notification UI. Lua gets access to the listed classes and value types, and C# can turn Lua
 * functions into the listed delegates.
 */
using System;
using System.Collections.Generic;
using DalvaRen;
using DalvaRen.Engine3D;
using DalvaRen.UI;
using DalvaRen.Utils;
using XLua;
using NotificationManager = DalvaRen.UI.NotificationManager;

namespace DalvaRen
{
    public static class LuaConfig
    {
        /// <summary>
        /// Classes Lua scripts may call. Closed generic types such as List&lt;Pattern3D&gt; are
        /// listed as their own entries, separate from their element types.
        /// </summary>
        [LuaCallCSharp]
        public static List<Type> dalvaren_lua_call_cs_classes = new List<Type>()
        {
                typeof(DalvaRen.Utils.PVector3),
                typeof(DalvaRen.Utils.PMatrix4x4),
                typeof(DalvaRen.Engine3D.CustomData),
                typeof(DalvaRen.Engine3D.Pattern),
                typeof(DalvaRen.Engine3D.Pattern3D),
                typeof(List<DalvaRen.Engine3D.Pattern3D>),
                typeof(DalvaRen.Engine3D.PatternManager),
                typeof(DalvaRen.Engine3D.PatternCollection),
                typeof(DalvaRen.Engine3D.Shape),
                typeof(List<DalvaRen.Engine3D.Shape>),
                typeof(DalvaRen.Engine3D.Script),
                typeof(DalvaRen.Engine3D.ScriptManager),
                typeof(DalvaRen.Engine3D.Frame),
                typeof(DalvaRen.Engine3D.FrameManager),
                typeof(DalvaRen.SettingManager),
                typeof(DalvaRen.SettingManager.LayerConfig),
                typeof(DalvaRen.SettingManager.LayerP),
                typeof(DalvaRen.SettingManager.LightConfig),
                typeof(DalvaRen.SettingManager.PVector4),
                typeof(DalvaRen.Info),
                typeof(DalvaRen.Gamepad),
                typeof(DalvaRen.Gamepads),
                typeof(DalvaRen.Engine3D.PaletteManager),
                typeof(DalvaRen.CameraControl),
                typeof(DalvaRen.Engine3D.Atlas.Slot),
                typeof(DalvaRen.ScriptPad),
                typeof(DalvaRen.Engine3D.GameProfile),
                typeof(DalvaRen.XRState),
                typeof(DalvaRen.UI.NotificationManager),
        };

        /// <summary>
        /// Value types for Lua access. With GCOptimize, xLua passes them between Lua and C# without
        /// boxing, which avoids a heap allocation on each crossing.
        /// </summary>
        [GCOptimize]
        [LuaCallCSharp]
        public static List<Type> dalvaren_lua_call_cs_structs = new List<Type>()
        {
                typeof(DalvaRen.Engine3D.RenderAlgo),
                typeof(DalvaRen.Engine3D.ZLayer),
                typeof(DalvaRen.Engine3D.Alignment),
                typeof(DalvaRen.Engine3D.Geo3DType),
                typeof(DalvaRen.Utils.IntVector2),
                typeof(DalvaRen.Utils.IntVector3),
                typeof(DalvaRen.CamMode),
                typeof(DalvaRen.UI.NotificationManager.MsgType),
        };

        /// <summary>
        /// Delegate types that C# code can bind Lua functions to, such as callbacks taking a
        /// Pattern3D or mapping an int to a float. A Lua function can only be turned into a
        /// delegate whose signature appears here.
        /// </summary>
        [CSharpCallLua]
        public static List<Type> CSharpCallLua = new List<Type>()
        {
            typeof(Action),
            typeof(Action<Pattern3D>),
            typeof(Func<bool>),
            typeof(Action<int, float>),
            typeof(Func<int, float>),
            typeof(Func<int, int>),
        };
    }
}
