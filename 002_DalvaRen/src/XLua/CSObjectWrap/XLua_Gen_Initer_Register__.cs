using System.Collections.Generic;
using XLua;
namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Registers lazy wrapper loaders so each listed engine type gets its Lua bindings only when a
    /// script first touches it.
    /// </summary>
    public class XLua_Gen_Initer_Register__
	{
        
        /// <summary>
        /// Each call pairs a type with the wrapper registration method for it; a type left out of
        /// this list is not given its wrapper here.
        /// </summary>
        static void wrapInit0(LuaEnv luaenv, ObjectTranslator translator)
        {
			translator.DelayWrapLoader(typeof(DalvaRen.Utils.PVector3), DalvaRenUtilsPVector3Wrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Utils.PMatrix4x4), DalvaRenUtilsPMatrix4x4Wrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.CustomData), DalvaRenEngine3DCustomDataWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.Pattern), DalvaRenEngine3DPatternWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.Pattern3D), DalvaRenEngine3DPattern3DWrap.__Register);
			// Closed generic lists need their own entries; a List of another element type is not
			// covered by this one.
			translator.DelayWrapLoader(typeof(System.Collections.Generic.List<DalvaRen.Engine3D.Pattern3D>), SystemCollectionsGenericList_1_DalvaRenEngine3DPattern3D_Wrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.PatternManager), DalvaRenEngine3DPatternManagerWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.PatternCollection), DalvaRenEngine3DPatternCollectionWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.Shape), DalvaRenEngine3DShapeWrap.__Register);
			// Shape lists are registered separately from Shape itself, so scripts can index and
			// iterate them through their own wrapper.
			translator.DelayWrapLoader(typeof(System.Collections.Generic.List<DalvaRen.Engine3D.Shape>), SystemCollectionsGenericList_1_DalvaRenEngine3DShape_Wrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.Script), DalvaRenEngine3DScriptWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.ScriptManager), DalvaRenEngine3DScriptManagerWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.Frame), DalvaRenEngine3DFrameWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.FrameManager), DalvaRenEngine3DFrameManagerWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.SettingManager), DalvaRenSettingManagerWrap.__Register);
			// Nested types are registered under their own wrappers; registering the outer
			// SettingManager does not cover them.
			translator.DelayWrapLoader(typeof(DalvaRen.SettingManager.LayerConfig), DalvaRenSettingManagerLayerConfigWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.SettingManager.LayerP), DalvaRenSettingManagerLayerPWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.SettingManager.LightConfig), DalvaRenSettingManagerLightConfigWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.SettingManager.PVector4), DalvaRenSettingManagerPVector4Wrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Info), DalvaRenInfoWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Gamepad), DalvaRenGamepadWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Gamepads), DalvaRenGamepadsWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.PaletteManager), DalvaRenEngine3DPaletteManagerWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.CameraControl), DalvaRenCameraControlWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.Atlas.Slot), DalvaRenEngine3DAtlasSlotWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.ScriptPad), DalvaRenScriptPadWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.GameProfile), DalvaRenEngine3DGameProfileWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.XRState), Nes3DXRStateWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.UI.NotificationManager), Nes3DUINotificationManagerWrap.__Register);
			// The entries from here down include enums and small value types as well as classes,
			// and each still needs its own loader.
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.RenderAlgo), DalvaRenEngine3DRenderAlgoWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.ZLayer), DalvaRenEngine3DZLayerWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.Alignment), DalvaRenEngine3DAlignmentWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Engine3D.Geo3DType), DalvaRenEngine3DGeo3DTypeWrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Utils.IntVector2), DalvaRenUtilsIntVector2Wrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.Utils.IntVector3), DalvaRenUtilsIntVector3Wrap.__Register);
			translator.DelayWrapLoader(typeof(DalvaRen.CamMode), DalvaRenCamModeWrap.__Register);
			// A nested enum also needs its own entry, separate from NotificationManager.
			translator.DelayWrapLoader(typeof(DalvaRen.UI.NotificationManager.MsgType), Nes3DUINotificationManagerMsgTypeWrap.__Register);
        }
		
		
		/// <summary>
		/// Entry point that runs the delayed registrations against the given translator.
		/// </summary>
		public static void Init(LuaEnv luaenv, ObjectTranslator translator)
        {
            wrapInit0(luaenv, translator);
		}
    }
}
