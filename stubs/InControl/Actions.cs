// Stand-in for InControl's PlayerActionSet, PlayerAction, two-axis actions and their controls: an action's value is
// the largest value of its bindings; Save()/Load(string) keep the bindings as text; ListenForBinding takes the
// next key that goes down (keyboard only: no gamepad is attached).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using UnityEngine;

namespace InControl
{
    /// <summary>
    /// Unlike InControl's OneAxisInputControl, which also offers WasPressed, WasReleased and
    /// LastValue, this stub keeps no previous-frame state. It gives only the current Value and
    /// IsPressed.
    /// </summary>
    public class OneAxisInputControl
    {
        private readonly Func<float> source;
        public float StateThreshold;

        public OneAxisInputControl(Func<float> source = null)
        {
            this.source = source;
        }

        public virtual float Value => source == null ? 0f : source();
        public bool IsPressed => Value > StateThreshold;
    }

    /// <summary>
    /// InControl's TwoAxisInputControl also gives X, Y and a Vector2 value. This stub has only the
    /// four directional controls, so callers must combine them themselves.
    /// </summary>
    public class TwoAxisInputControl
    {
        public OneAxisInputControl Left { get; protected set; }
        public OneAxisInputControl Right { get; protected set; }
        public OneAxisInputControl Down { get; protected set; }
        public OneAxisInputControl Up { get; protected set; }

        public float StateThreshold
        {
            get { return Up.StateThreshold; }
            set { Left.StateThreshold = Right.StateThreshold = Down.StateThreshold = Up.StateThreshold = value; }
        }
    }

    /// <summary>Opposite actions cancel: X is right minus left, Y is up minus down.</summary>
    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        internal PlayerTwoAxisAction(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up)
        {
            Left = new OneAxisInputControl(() => Math.Max(0f, left.Value - right.Value));
            Right = new OneAxisInputControl(() => Math.Max(0f, right.Value - left.Value));
            Down = new OneAxisInputControl(() => Math.Max(0f, down.Value - up.Value));
            Up = new OneAxisInputControl(() => Math.Max(0f, up.Value - down.Value));
        }
    }

    public class PlayerAction : OneAxisInputControl
    {
        private readonly List<BindingSource> bindings = new List<BindingSource>();
        private int listenFrame = -1;

        public string Name { get; }
        public PlayerActionSet Owner { get; }
        public BindingListenOptions ListenOptions { get; set; }
        public ReadOnlyCollection<BindingSource> Bindings => bindings.AsReadOnly();
        public bool IsListeningForBinding => InputManager.listening.Contains(this);

        internal PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
        }

        public override float Value
        {
            get
            {
                float v = 0f;
                foreach (var b in bindings)
                    v = Math.Max(v, b.GetValue(Owner.Device));
                return v;
            }
        }

        public bool AddBinding(BindingSource binding)
        {
            if (binding == null || bindings.Contains(binding))
                return false;
            bindings.Add(binding);
            return true;
        }

        /// <summary>
        /// InControl keeps default bindings apart, so that resetting an action restores them. This
        /// stub only adds the combination as an ordinary binding. Keys equal to Key.None are
        /// dropped, and if none remain, nothing is added and it returns false.
        /// </summary>
        public bool AddDefaultBinding(params Key[] keys)
        {
            keys = keys.Where(k => k != Key.None).ToArray();
            return keys.Length > 0 && AddBinding(new KeyBindingSource(keys));
        }

        public void ClearBindings()
        {
            bindings.Clear();
        }

        public void ListenForBinding()
        {
            foreach (var other in Owner.Actions)
                if (other != this && other.IsListeningForBinding)
                    other.StopListeningForBinding();
            if (!IsListeningForBinding)
                InputManager.listening.Add(this);
            listenFrame = Time.frameCount;
        }

        public void StopListeningForBinding()
        {
            if (InputManager.listening.Remove(this))
                (ListenOptions ?? Owner.ListenOptions).OnBindingEnded?.Invoke(this);
        }

        /// <summary>A key that went down after the frame the listening began becomes the binding.</summary>
        internal void PollListen()
        {
            var o = ListenOptions ?? Owner.ListenOptions;
            if (!o.IncludeKeys || Time.frameCount == listenFrame)
                return;
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None || (!o.IncludeModifiersAsFirstClassKeys && IsModifier(k)))
                    continue;
                if (!Enum.TryParse(k.ToString(), out KeyCode c) || !Input.GetKeyDown(c))
                    continue;
                var mods = o.IncludeModifiersAsFirstClassKeys ? new Key[0] : HeldModifiers();
                TryBind(new KeyBindingSource(mods.Append(k).ToArray()), o);
                return;
            }
        }

        private void TryBind(BindingSource binding, BindingListenOptions o)
        {
            if (bindings.Contains(binding))
            {
                o.OnBindingRejected?.Invoke(this, binding, BindingSourceRejectionType.DuplicateBindingOnAction);
                return;
            }
            var holders = Owner.Actions.Where(a => a != this && a.bindings.Contains(binding)).ToList();
            if (holders.Count > 0 && !o.AllowDuplicateBindingsPerSet)
            {
                if (!o.UnsetDuplicateBindingsOnSet)
                {
                    o.OnBindingRejected?.Invoke(this, binding, BindingSourceRejectionType.DuplicateBindingOnActionSet);
                    return;
                }
                holders.ForEach(a => a.bindings.Remove(binding));
            }
            if (o.MaxAllowedBindingsPerType > 0)
            {
                var same = bindings.Where(b => b.BindingSourceType == binding.BindingSourceType).ToList();
                for (int i = 0; i <= same.Count - o.MaxAllowedBindingsPerType; i++)
                    bindings.Remove(same[i]);
            }
            bindings.Add(binding);
            o.OnBindingAdded?.Invoke(this, binding);
            StopListeningForBinding();
        }

        private static bool IsModifier(Key k) => k >= Key.LeftShift && k <= Key.RightAlt;

        private static Key[] HeldModifiers() => Enum.GetValues(typeof(Key)).Cast<Key>()
            .Where(k => IsModifier(k) && Enum.TryParse(k.ToString(), out KeyCode c) && Input.GetKey(c)).ToArray();
    }

    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> actions = new List<PlayerAction>();

        public InputDevice Device { get; set; }
        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();
        public ReadOnlyCollection<PlayerAction> Actions => actions.AsReadOnly();
        public bool IsListeningForBinding => actions.Any(a => a.IsListeningForBinding);

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name, this);
            actions.Add(action);
            return action;
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            return new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
        }

        /// <summary>The bindings as text: one line per action, its name then its bindings, tab separated.</summary>
        public string Save()
        {
            var sb = new StringBuilder();
            foreach (var a in actions)
                sb.Append(a.Name).Append(string.Concat(a.Bindings.Select(b => "\t" + b.Code))).Append('\n');
            return sb.ToString();
        }

        /// <summary>Replaces the bindings of the actions named in data (text made by Save).</summary>
        public void Load(string data)
        {
            if (data == null)
                return;
            foreach (var line in data.Split('\n'))
            {
                var parts = line.Split('\t');
                var action = actions.FirstOrDefault(a => a.Name == parts[0]);
                if (action == null)
                    continue;
                action.ClearBindings();
                foreach (var code in parts.Skip(1))
                    action.AddBinding(BindingSource.Parse(code));
            }
        }
    }
}
