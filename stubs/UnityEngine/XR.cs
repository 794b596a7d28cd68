// Stand-in for Unity's UnityEngine.XR: no headset and no tracked device (no device loaded, lists empty, values false/zero).
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }
    public enum TrackingSpaceType { Stationary, RoomScale }
    public enum UserPresenceState { Unsupported = -1, NotPresent, Present, Unknown }
    public enum TrackingOriginModeFlags { Unknown = 0, Device = 1, Floor = 2, TrackingReference = 4 }

    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static bool isDeviceActive => false;
        public static string loadedDeviceName { get; private set; } = "";
        public static string[] supportedDevices => new string[0];
        public static bool showDeviceView { get; set; } = true;
        public static int eyeTextureWidth => 0;
        public static int eyeTextureHeight => 0;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static float renderViewportScale { get; set; } = 1f;
        /// <summary>Only "None" or "" load: no VR runtime is present here.</summary>
        public static void LoadDeviceByName(string deviceName) => LoadDeviceByName(new[] { deviceName });
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) { loadedDeviceName = ""; }
    }

    public static class XRDevice
    {
        public static bool isPresent => false;
        public static string model => "";
        public static float refreshRate => 0f;
        public static UserPresenceState userPresence => UserPresenceState.Unsupported;
        public static bool SetTrackingSpaceType(TrackingSpaceType t) => false;
        public static TrackingSpaceType GetTrackingSpaceType() => TrackingSpaceType.Stationary;
        public static IntPtr GetNativePtr() => IntPtr.Zero;
        public static event Action<string> deviceLoaded;
    }

    public static class InputTracking
    {
        public static void Recenter() { }
        public static void GetNodeStates(List<XRNodeState> nodeStates) => nodeStates.Clear();
        public static Vector3 GetLocalPosition(XRNode node) => Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => Quaternion.identity;
        public static bool disablePositionalTracking { get; set; }
        public static event Action<XRNodeState> trackingAcquired, trackingLost, nodeAdded, nodeRemoved;
    }

    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public bool tracked { get; set; }
        public ulong uniqueID { get; set; }
        public bool TryGetPosition(out Vector3 position) { position = Vector3.zero; return false; }
        public bool TryGetRotation(out Quaternion rotation) { rotation = Quaternion.identity; return false; }
        public bool TryGetVelocity(out Vector3 velocity) { velocity = Vector3.zero; return false; }
        public bool TryGetAngularVelocity(out Vector3 v) { v = Vector3.zero; return false; }
        public bool TryGetAcceleration(out Vector3 acceleration) { acceleration = Vector3.zero; return false; }
    }

    public struct InputFeatureUsage<T>
    {
        public string name { get; }
        public InputFeatureUsage(string usageName) { name = usageName; }
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> isTracked = new InputFeatureUsage<bool>("IsTracked"), primaryButton = new InputFeatureUsage<bool>("PrimaryButton"),
            secondaryButton = new InputFeatureUsage<bool>("SecondaryButton"), triggerButton = new InputFeatureUsage<bool>("TriggerButton"), gripButton = new InputFeatureUsage<bool>("GripButton"),
            menuButton = new InputFeatureUsage<bool>("MenuButton"), primary2DAxisClick = new InputFeatureUsage<bool>("Primary2DAxisClick"), userPresence = new InputFeatureUsage<bool>("UserPresence");
        public static readonly InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger"), grip = new InputFeatureUsage<float>("Grip");
        public static readonly InputFeatureUsage<Vector2> primary2DAxis = new InputFeatureUsage<Vector2>("Primary2DAxis"), secondary2DAxis = new InputFeatureUsage<Vector2>("Secondary2DAxis");
        public static readonly InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>("DevicePosition"), deviceVelocity = new InputFeatureUsage<Vector3>("DeviceVelocity"),
            deviceAcceleration = new InputFeatureUsage<Vector3>("DeviceAcceleration"), deviceAngularVelocity = new InputFeatureUsage<Vector3>("DeviceAngularVelocity");
        public static readonly InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>("DeviceRotation");
    }

    [Flags] public enum InputDeviceCharacteristics : uint { None = 0, HeadMounted = 1, Camera = 2, HeldInHand = 4, HandTracking = 8, EyeTracking = 16, TrackedDevice = 32, Controller = 64, TrackingReference = 128, Left = 256, Right = 512, Simulated6DOF = 1024 }

    public struct InputDevice
    {
        public bool isValid => false;
        public string name => "";
        public InputDeviceCharacteristics characteristics => InputDeviceCharacteristics.None;
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) { value = false; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value) { value = 0f; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value) { value = Vector2.zero; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value) { value = Vector3.zero; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Quaternion> usage, out Quaternion value) { value = Quaternion.identity; return false; }
        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f) => false;
    }

    public static class InputDevices
    {
        public static InputDevice GetDeviceAtXRNode(XRNode node) => new InputDevice();
        public static void GetDevices(List<InputDevice> inputDevices) => inputDevices.Clear();
        public static void GetDevicesAtXRNode(XRNode node, List<InputDevice> inputDevices) => inputDevices.Clear();
        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics c, List<InputDevice> inputDevices) => inputDevices.Clear();
        public static event Action<InputDevice> deviceConnected, deviceDisconnected;
    }
}
