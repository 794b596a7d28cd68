// Stand-in for InControl's binding sources and listen options: a key binding reads UnityEngine.Input (the
// stand-in keyboard); a device binding reads the action set's device (none is ever attached).
using System;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        public abstract BindingSourceType BindingSourceType { get; }
        public abstract float GetValue(InputDevice device);
        /// <summary>The binding as one token of PlayerActionSet.Save.</summary>
        internal abstract string Code { get; }

        internal static BindingSource Parse(string code)
        {
            if (code.StartsWith("K:"))
            {
                var keys = code.Substring(2).Split('+').Select(k => Enum.TryParse(k, out Key key) ? key : Key.None).ToArray();
                return keys.Length > 0 && !keys.Contains(Key.None) ? new KeyBindingSource(keys) : null;
            }
            if (code.StartsWith("D:") && Enum.TryParse(code.Substring(2), out InputControlType control))
                return new DeviceBindingSource(control);
            return null;
        }

        public bool Equals(BindingSource other) => other != null && Code == other.Code;
        public override bool Equals(object obj) => Equals(obj as BindingSource);
        public override int GetHashCode() => Code.GetHashCode();
    }

    public class KeyBindingSource : BindingSource
    {
        private readonly Key[] keys;
        private readonly KeyCode[] codes;

        public KeyBindingSource(params Key[] keys)
        {
            this.keys = keys;
            codes = keys.Select(k => Enum.TryParse(k.ToString(), out KeyCode c) ? c : KeyCode.None).ToArray();
        }

        public override string Name => string.Join(" + ", keys);
        public override string DeviceName => "Keyboard";
        public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;
        internal override string Code => "K:" + string.Join("+", keys);

        /// <summary>1 while every key of the combination is held.</summary>
        public override float GetValue(InputDevice device)
        {
            foreach (var c in codes)
                if (c == KeyCode.None || !Input.GetKey(c))
                    return 0f;
            return 1f;
        }
    }

    public class DeviceBindingSource : BindingSource
    {
        private readonly InputControlType control;

        public DeviceBindingSource(InputControlType control)
        {
            this.control = control;
        }

        public override string Name => control.ToString();
        public override string DeviceName => "Controller";
        public override BindingSourceType BindingSourceType => BindingSourceType.DeviceBindingSource;
        internal override string Code => "D:" + control;
        public override float GetValue(InputDevice device) => device == null ? 0f : device.GetValue(control);
    }

    public class BindingListenOptions
    {
        public bool IncludeKeys = true;
        /// <summary>
        /// PollListen reads only IncludeKeys and IncludeModifiersAsFirstClassKeys. The controller
        /// and mouse options here have no effect, whereas InControl listens for controller controls
        /// and mouse buttons when they are set.
        /// </summary>
        public bool IncludeControllers = true;
        public bool IncludeUnknownControllers;
        public bool IncludeNonStandardControls = true;
        public bool IncludeMouseButtons;
        public bool IncludeModifiersAsFirstClassKeys;
        public bool AllowDuplicateBindingsPerSet;
        public bool UnsetDuplicateBindingsOnSet;
        public uint MaxAllowedBindingsPerType;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
        public Action<PlayerAction> OnBindingEnded;
    }
}
