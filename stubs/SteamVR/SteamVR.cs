// Stand-in for SteamVR's Unity plugin (Valve.VR): no headset and no controller, so every action reads false,
// poses stand still and the system events (dashboard open/close...) never fire.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources { Any, LeftHand, RightHand, Head }

    public class SteamVR_Action_Boolean
    {
        public bool GetState(SteamVR_Input_Sources inputSource) => false;
    }

    public class SteamVR_ActionSet
    {
        public bool IsActive { get; private set; }
        /// <summary>
        /// Only IsActive is set in this stub. The source, priority and disableAllOtherActionSets
        /// arguments are ignored, whereas SteamVR, when disableAllOtherActionSets is true, also
        /// deactivates the other action sets.
        /// </summary>
        public void Activate(SteamVR_Input_Sources activateForSource = SteamVR_Input_Sources.Any, int priority = 0, bool disableAllOtherActionSets = false) => IsActive = true;
        public void Deactivate(SteamVR_Input_Sources forSource = SteamVR_Input_Sources.Any) => IsActive = false;
    }

    /// <summary>The actions of the program's action manifest (default and dalvaren sets).</summary>
    public static class SteamVR_Actions
    {
        public static SteamVR_Action_Boolean default_InteractUI = new SteamVR_Action_Boolean();
        public static SteamVR_Action_Boolean dalvaren_Left = new SteamVR_Action_Boolean(), dalvaren_Right = new SteamVR_Action_Boolean(),
            dalvaren_Up = new SteamVR_Action_Boolean(), dalvaren_Down = new SteamVR_Action_Boolean(), dalvaren_A = new SteamVR_Action_Boolean(),
            dalvaren_B = new SteamVR_Action_Boolean(), dalvaren_Start = new SteamVR_Action_Boolean(), dalvaren_Select = new SteamVR_Action_Boolean(),
            dalvaren_RotLeft = new SteamVR_Action_Boolean(), dalvaren_RotRight = new SteamVR_Action_Boolean(), dalvaren_RotUp = new SteamVR_Action_Boolean(),
            dalvaren_RotDown = new SteamVR_Action_Boolean(), dalvaren_ZoomOut = new SteamVR_Action_Boolean(), dalvaren_ZoomIn = new SteamVR_Action_Boolean(),
            dalvaren_RollBack = new SteamVR_Action_Boolean(), dalvaren_FastForward = new SteamVR_Action_Boolean(), dalvaren_QuickSave = new SteamVR_Action_Boolean(),
            dalvaren_QuickLoad = new SteamVR_Action_Boolean(), dalvaren_Menu = new SteamVR_Action_Boolean();
    }

    /// <summary>A tracked pose; without a headset it does not move.</summary>
    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Input_Sources inputSource;
        public Vector3 GetVelocity() => Vector3.zero;
    }

    /// <summary>Estimates velocity and acceleration from this transform's position over the last frames.</summary>
    public class VelocityEstimator : MonoBehaviour
    {
        public int velocityAverageFrames = 5;
        private readonly List<Vector3> positions = new List<Vector3>();
        private readonly List<float> times = new List<float>();
        private bool estimating;

        public void BeginEstimatingVelocity()
        {
            positions.Clear();
            times.Clear();
            estimating = true;
        }

        public void FinishEstimatingVelocity() => estimating = false;

        void Update()
        {
            if (!estimating)
                return;
            positions.Add(transform.position);
            times.Add(Time.time);
            if (positions.Count > velocityAverageFrames + 1)
            {
                positions.RemoveAt(0);
                times.RemoveAt(0);
            }
        }

        private Vector3 Velocity(int from, int to)
        {
            float dt = times[to] - times[from];
            return dt > 0f ? (positions[to] - positions[from]) / dt : Vector3.zero;
        }

        public Vector3 GetVelocityEstimate() => positions.Count < 2 ? Vector3.zero : Velocity(0, positions.Count - 1);

        public Vector3 GetAccelerationEstimate()
        {
            int n = positions.Count;
            if (n < 3)
                return Vector3.zero;
            float dt = (times[n - 1] - times[0]) / 2f;
            return dt > 0f ? (Velocity(n / 2, n - 1) - Velocity(0, n / 2)) / dt : Vector3.zero;
        }
    }

    /// <summary>
    /// The members here are numbered 0 to 5 in declaration order. OpenVR's EVREventType gives these
    /// events other, non-consecutive values, so a raw eventType from the real runtime does not map
    /// onto this enum.
    /// </summary>
    public enum EVREventType { VREvent_None, VREvent_InputFocusCaptured, VREvent_InputFocusReleased, VREvent_DashboardActivated, VREvent_DashboardDeactivated, VREvent_Quit }

    public struct VREvent_t
    {
        public uint eventType;
        public uint trackedDeviceIndex;
        public float eventAgeSeconds;
    }

    /// <summary>The plugin's event hub; no runtime sends system events here.</summary>
    public static class SteamVR_Events
    {
        public class Event<T>
        {
            private UnityAction<T> listeners;
            public void Listen(UnityAction<T> action) => listeners += action;
            public void Remove(UnityAction<T> action) => listeners -= action;
            public void Send(T arg) => listeners?.Invoke(arg);
        }

        private static readonly Dictionary<EVREventType, Event<VREvent_t>> systemEvents = new Dictionary<EVREventType, Event<VREvent_t>>();

        public static Event<VREvent_t> System(EVREventType eventType)
        {
            lock (systemEvents)
            {
                if (!systemEvents.TryGetValue(eventType, out var e))
                    systemEvents[eventType] = e = new Event<VREvent_t>();
                return e;
            }
        }
    }
}
