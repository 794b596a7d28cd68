// Stand-in for InControl's InputDevice, InputManager and InControlManager: no gamepad is ever attached, so
// Devices is empty and the device events never fire; InputManager.Update runs binding listening once a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        /// <summary>The "no device" object, compared by reference.</summary>
        public static readonly InputDevice Null = new InputDevice("None");

        public string Name { get; }
        public string Meta { get; }
        public bool IsKnown { get; } = true;
        public InputDeviceClass DeviceClass { get; } = InputDeviceClass.Unknown;

        public InputDevice(string name)
        {
            Name = name;
            Meta = name;
        }

        /// <summary>The value of one control; the stand-in devices report no input.</summary>
        public virtual float GetValue(InputControlType control) => 0f;
    }

    public static class InputManager
    {
        public static IReadOnlyList<InputDevice> Devices { get; } = new List<InputDevice>().AsReadOnly();
        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;
        public static event Action<InputDevice> OnActiveDeviceChanged;

        internal static readonly List<PlayerAction> listening = new List<PlayerAction>();
        private static int lastFrame = -1;

        /// <summary>Once a frame: gives listening actions the key that went down.</summary>
        public static void Update()
        {
            if (lastFrame == Time.frameCount)
                return;
            lastFrame = Time.frameCount;
            foreach (var action in listening.ToArray())
                action.PollListen();
        }
    }

    public class InControlManager : MonoBehaviour
    {
        private static InControlManager instance;
        public bool enableNativeInput;

        /// <summary>The scene's manager; one is made on first use when the scene has none.</summary>
        public static InControlManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new GameObject("InControl").AddComponent<InControlManager>();
                return instance;
            }
        }

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            InputManager.Update();
        }
    }
}
