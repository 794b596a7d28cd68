// Stand-in for the CurvedUI asset: the settings keep the curve angle, the raycaster is a plain GraphicRaycaster,
// the input module keeps its control method and camera; nothing is bent or drawn.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CurvedUI
{
    public class CurvedUIVertexEffect : MonoBehaviour { }

    public class CurvedUIRaycaster : GraphicRaycaster { }

    public class CurvedUIHandSwitcher : MonoBehaviour { }

    public class CurvedUISettings : MonoBehaviour
    {
        public int Angle { get; set; } = 90;
    }

    public class CurvedUIEventSystem : EventSystem
    {
        public static CurvedUIEventSystem instance { get; private set; }
        protected override void Awake()
        {
            base.Awake();
            instance = this;
        }
    }

    public class CurvedUIInputModule : StandaloneInputModule
    {
        public enum CUIControlMethod { MOUSE, GAZE, WORLD_MOUSE, CUSTOM_RAY, VIVE, OCULUSVR, GOOGLEVR, STEAMVR_2, UNITY_XR }
        public enum Hand { Both, Right, Left }
        public static CurvedUIInputModule Instance { get; private set; }
        public GameObject LeftController, RightController;
        protected override void Awake() { Instance = this; }
        public static CUIControlMethod ControlMethod { get; set; }
        /// <summary>The custom controller's button; no controller is attached here.</summary>
        public static bool CustomControllerButtonState { get; set; }
        public Camera EventCamera { get; set; }
    }

    public static class CurvedUIExtensions
    {
        public static T AddComponentIfMissing<T>(this Component component) where T : Component
        {
            var c = component.GetComponent<T>();
            return c != null ? c : component.gameObject.AddComponent<T>();
        }
    }
}
