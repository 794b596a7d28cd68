// Stand-in for Unity's UnityEngine.XR: no headset and no tracked device (no device loaded, lists empty, values false/zero).
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye, RightEye, CenterEye, Head, LeftHand, RightHand, GameController, TrackingReference, HardwareTracker }
    public enum TrackingSpaceType { Stationary, RoomScale }

    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static string loadedDeviceName { get; private set; } = "";
        public static bool showDeviceView { get; set; } = true;
        public static int eyeTextureHeight => 0;
        /// <summary>Only "None" or "" load: no VR runtime is present here.</summary>
        public static void LoadDeviceByName(string deviceName) => LoadDeviceByName(new[] { deviceName });
        /// <summary>
        /// Whatever names it is given, this stub empties loadedDeviceName at once, whereas Unity
        /// tries the listed devices in order and loads the first one it supports.
        /// </summary>
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) { loadedDeviceName = ""; }
    }

    public static class XRDevice
    {
        public static string model => "";
        public static float refreshRate => 0f;
        public static bool SetTrackingSpaceType(TrackingSpaceType t) => false;
    }

    public static class InputTracking
    {
        public static void Recenter() { }
    }

    public struct XRNodeState
    {
        public bool TryGetPosition(out Vector3 position) { position = Vector3.zero; return false; }
        public bool TryGetRotation(out Quaternion rotation) { rotation = Quaternion.identity; return false; }
        public bool TryGetVelocity(out Vector3 velocity) { velocity = Vector3.zero; return false; }
        public bool TryGetAcceleration(out Vector3 acceleration) { acceleration = Vector3.zero; return false; }
    }

    public struct InputFeatureUsage<T>
    {
        public string name { get; }
        public InputFeatureUsage(string usageName) { name = usageName; }
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>("DevicePosition"), deviceVelocity = new InputFeatureUsage<Vector3>("DeviceVelocity"),
            deviceAcceleration = new InputFeatureUsage<Vector3>("DeviceAcceleration");
        public static readonly InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>("DeviceRotation");
    }

    public struct InputDevice
    {
        public bool isValid => false;
        public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value) { value = Vector3.zero; return false; }
        public bool TryGetFeatureValue(InputFeatureUsage<Quaternion> usage, out Quaternion value) { value = Quaternion.identity; return false; }
    }

    public static class InputDevices
    {
        public static InputDevice GetDeviceAtXRNode(XRNode node) => new InputDevice();
    }
}
