using System;
using XLua;
using UnityEngine;
using DalvaRen.Engine3D;
using RealStatePtr = System.IntPtr;

namespace XLua
{
    public class StaticLuaCallbacks_Wrap
    {
        /// <summary>
        /// Called when Lua reads an element of a C# array. Each branch matches the exact array
        /// type, so a derived or covariant array type falls through to the final false and is left
        /// to the general path. The index is used as given: an index outside 0..Length-1 throws
        /// IndexOutOfRangeException instead of returning false.
        /// </summary>
        internal static bool __tryArrayGet(Type type, RealStatePtr L, ObjectTranslator translator,  object obj, int index)
        {
            // Each value-type element is pushed through its dedicated push routine, so Lua
            // receives that type's own representation and the element is not boxed on this path.
            if (type == typeof(DalvaRen.Engine3D.RenderAlgo[]))
            {
                var array_DalvaRenEngine3DRenderAlgo = obj as DalvaRen.Engine3D.RenderAlgo[];
                ObjectTranslator_Gen.PushDalvaRenEngine3DRenderAlgo(translator, L, array_DalvaRenEngine3DRenderAlgo[index]);
                return true;
            }
            if (type == typeof(DalvaRen.Engine3D.ZLayer[]))
            {
                var array_DalvaRenEngine3DZLayer = obj as DalvaRen.Engine3D.ZLayer[];
                ObjectTranslator_Gen.PushDalvaRenEngine3DZLayer(translator, L, array_DalvaRenEngine3DZLayer[index]);
                return true;
            }
            if (type == typeof(DalvaRen.Engine3D.Alignment[]))
            {
                var array_DalvaRenEngine3DAlignment = obj as DalvaRen.Engine3D.Alignment[];
                ObjectTranslator_Gen.PushDalvaRenEngine3DAlignment(translator, L, array_DalvaRenEngine3DAlignment[index]);
                return true;
            }
            if (type == typeof(DalvaRen.Engine3D.Geo3DType[]))
            {
                var array_DalvaRenEngine3DGeo3DType = obj as DalvaRen.Engine3D.Geo3DType[];
                ObjectTranslator_Gen.PushDalvaRenEngine3DGeo3DType(translator, L, array_DalvaRenEngine3DGeo3DType[index]);
                return true;
            }
            if (type == typeof(DalvaRen.Utils.IntVector2[]))
            {
                var array_DalvaRenUtilsIntVector2 = obj as DalvaRen.Utils.IntVector2[];
                ObjectTranslator_Gen.PushDalvaRenUtilsIntVector2(translator, L, array_DalvaRenUtilsIntVector2[index]);
                return true;
            }
            if (type == typeof(DalvaRen.Utils.IntVector3[]))
            {
                var array_DalvaRenUtilsIntVector3 = obj as DalvaRen.Utils.IntVector3[];
                ObjectTranslator_Gen.PushDalvaRenUtilsIntVector3(translator, L, array_DalvaRenUtilsIntVector3[index]);
                return true;
            }
            // CamMode and the NotificationManager MsgType lie outside the Engine3D namespace, yet
            // they are handled here in the same way as the enums above it.
            if (type == typeof(DalvaRen.CamMode[]))
            {
                var array_DalvaRenCamMode = obj as DalvaRen.CamMode[];
                ObjectTranslator_Gen.PushDalvaRenCamMode(translator, L, array_DalvaRenCamMode[index]);
                return true;
            }
            if (type == typeof(DalvaRen.UI.NotificationManager.MsgType[]))
            {
                var array_Nes3DUINotificationManagerMsgType = obj as DalvaRen.UI.NotificationManager.MsgType[];
                ObjectTranslator_Gen.PushNes3DUINotificationManagerMsgType(translator, L, array_Nes3DUINotificationManagerMsgType[index]);
                return true;
            }
            if (type == typeof(UnityEngine.Vector2[]))
            {
                var array_UnityEngineVector2 = obj as UnityEngine.Vector2[];
                ObjectTranslator_Gen.PushUnityEngineVector2(translator, L, array_UnityEngineVector2[index]);
                return true;
            }
            if (type == typeof(UnityEngine.Vector3[]))
            {
                var array_UnityEngineVector3 = obj as UnityEngine.Vector3[];
                ObjectTranslator_Gen.PushUnityEngineVector3(translator, L, array_UnityEngineVector3[index]);
                return true;
            }
            if (type == typeof(UnityEngine.Vector4[]))
            {
                var array_UnityEngineVector4 = obj as UnityEngine.Vector4[];
                ObjectTranslator_Gen.PushUnityEngineVector4(translator, L, array_UnityEngineVector4[index]);
                return true;
            }
            if (type == typeof(UnityEngine.Color[]))
            {
                var array_UnityEngineColor = obj as UnityEngine.Color[];
                ObjectTranslator_Gen.PushUnityEngineColor(translator, L, array_UnityEngineColor[index]);
                return true;
            }
            if (type == typeof(UnityEngine.Quaternion[]))
            {
                var array_UnityEngineQuaternion = obj as UnityEngine.Quaternion[];
                ObjectTranslator_Gen.PushUnityEngineQuaternion(translator, L, array_UnityEngineQuaternion[index]);
                return true;
            }
            if (type == typeof(UnityEngine.Ray[]))
            {
                var array_UnityEngineRay = obj as UnityEngine.Ray[];
                ObjectTranslator_Gen.PushUnityEngineRay(translator, L, array_UnityEngineRay[index]);
                return true;
            }
            if (type == typeof(UnityEngine.Bounds[]))
            {
                var array_UnityEngineBounds = obj as UnityEngine.Bounds[];
                ObjectTranslator_Gen.PushUnityEngineBounds(translator, L, array_UnityEngineBounds[index]);
                return true;
            }
            if (type == typeof(UnityEngine.Ray2D[]))
            {
                var array_UnityEngineRay2D = obj as UnityEngine.Ray2D[];
                ObjectTranslator_Gen.PushUnityEngineRay2D(translator, L, array_UnityEngineRay2D[index]);
                return true;
            }

            // False means this array type is not handled here, and the caller has to deal with it
            // another way. It does not signal an error.
            return false;
        }

        /// <summary>
        /// Called when Lua writes an element of a C# array. array_idx is the C# array slot and
        /// obj_idx is the Lua stack slot that holds the new value. The two must not be swapped.
        /// </summary>
        internal static bool __tryArraySet(Type type, RealStatePtr L, ObjectTranslator translator, object obj, int array_idx, int obj_idx)
        {
            // The value is converted straight into the array slot through the out parameter, with
            // no temporary. If the conversion fails partway, whatever Get leaves in the slot stays
            // there.
            if (type == typeof(DalvaRen.Engine3D.RenderAlgo[]))
            {
                var array_DalvaRenEngine3DRenderAlgo = obj as DalvaRen.Engine3D.RenderAlgo[];
                // Because arrays are reference types, the write lands in the array shared with C#,
                // so C# code holding the same array sees the change.
                translator.Get(L, obj_idx, out array_DalvaRenEngine3DRenderAlgo[array_idx]);
                return true;
            }
            if (type == typeof(DalvaRen.Engine3D.ZLayer[]))
            {
                var array_DalvaRenEngine3DZLayer = obj as DalvaRen.Engine3D.ZLayer[];
                translator.Get(L, obj_idx, out array_DalvaRenEngine3DZLayer[array_idx]);
                return true;
            }
            if (type == typeof(DalvaRen.Engine3D.Alignment[]))
            {
                var array_DalvaRenEngine3DAlignment = obj as DalvaRen.Engine3D.Alignment[];
                translator.Get(L, obj_idx, out array_DalvaRenEngine3DAlignment[array_idx]);
                return true;
            }
            if (type == typeof(DalvaRen.Engine3D.Geo3DType[]))
            {
                var array_DalvaRenEngine3DGeo3DType = obj as DalvaRen.Engine3D.Geo3DType[];
                translator.Get(L, obj_idx, out array_DalvaRenEngine3DGeo3DType[array_idx]);
                return true;
            }
            if (type == typeof(DalvaRen.Utils.IntVector2[]))
            {
                var array_DalvaRenUtilsIntVector2 = obj as DalvaRen.Utils.IntVector2[];
                translator.Get(L, obj_idx, out array_DalvaRenUtilsIntVector2[array_idx]);
                return true;
            }
            if (type == typeof(DalvaRen.Utils.IntVector3[]))
            {
                var array_DalvaRenUtilsIntVector3 = obj as DalvaRen.Utils.IntVector3[];
                translator.Get(L, obj_idx, out array_DalvaRenUtilsIntVector3[array_idx]);
                return true;
            }
            if (type == typeof(DalvaRen.CamMode[]))
            {
                var array_DalvaRenCamMode = obj as DalvaRen.CamMode[];
                translator.Get(L, obj_idx, out array_DalvaRenCamMode[array_idx]);
                return true;
            }
            if (type == typeof(DalvaRen.UI.NotificationManager.MsgType[]))
            {
                var array_Nes3DUINotificationManagerMsgType = obj as DalvaRen.UI.NotificationManager.MsgType[];
                translator.Get(L, obj_idx, out array_Nes3DUINotificationManagerMsgType[array_idx]);
                return true;
            }
            if (type == typeof(UnityEngine.Vector2[]))
            {
                var array_UnityEngineVector2 = obj as UnityEngine.Vector2[];
                translator.Get(L, obj_idx, out array_UnityEngineVector2[array_idx]);
                return true;
            }
            if (type == typeof(UnityEngine.Vector3[]))
            {
                var array_UnityEngineVector3 = obj as UnityEngine.Vector3[];
                translator.Get(L, obj_idx, out array_UnityEngineVector3[array_idx]);
                return true;
            }
            if (type == typeof(UnityEngine.Vector4[]))
            {
                var array_UnityEngineVector4 = obj as UnityEngine.Vector4[];
                translator.Get(L, obj_idx, out array_UnityEngineVector4[array_idx]);
                return true;
            }
            if (type == typeof(UnityEngine.Color[]))
            {
                var array_UnityEngineColor = obj as UnityEngine.Color[];
                translator.Get(L, obj_idx, out array_UnityEngineColor[array_idx]);
                return true;
            }
            if (type == typeof(UnityEngine.Quaternion[]))
            {
                var array_UnityEngineQuaternion = obj as UnityEngine.Quaternion[];
                translator.Get(L, obj_idx, out array_UnityEngineQuaternion[array_idx]);
                return true;
            }
            if (type == typeof(UnityEngine.Ray[]))
            {
                var array_UnityEngineRay = obj as UnityEngine.Ray[];
                translator.Get(L, obj_idx, out array_UnityEngineRay[array_idx]);
                return true;
            }
            if (type == typeof(UnityEngine.Bounds[]))
            {
                var array_UnityEngineBounds = obj as UnityEngine.Bounds[];
                translator.Get(L, obj_idx, out array_UnityEngineBounds[array_idx]);
                return true;
            }
            if (type == typeof(UnityEngine.Ray2D[]))
            {
                var array_UnityEngineRay2D = obj as UnityEngine.Ray2D[];
                translator.Get(L, obj_idx, out array_UnityEngineRay2D[array_idx]);
                return true;
            }

            // False lets the caller fall back to its general conversion path for array types that
            // are not listed.
            return false;
        }
    }
}
