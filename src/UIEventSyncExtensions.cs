/*
 * Extension methods that set a UI control's value on the main thread without notifying its
 * listeners. Each swaps the control's change event for a shared empty one, assigns the value, then
 * restores the original event. Code can therefore update a widget from settings without triggering
 * the handlers that would write the setting back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UIWidgets;
using DalvaRen.Utils;

namespace DalvaRen {
    public static class UIEventSyncExtensions {
		/// <summary>
		/// Shared and never given listeners, so a value set while it is attached notifies no one.
		/// </summary>
		private static Slider.SliderEvent emptySliderEvent = new Slider.SliderEvent();
        public static void SetValue(this UnityEngine.UI.Slider instance, float value)
        {
            // Queued to the main thread, so the value may be applied after this call returns.
            Misc.RunInMainThread(()=>
            {
                var temp = instance.onValueChanged;
                instance.onValueChanged = emptySliderEvent;
                instance.value = value;
                // Restoring the saved event brings every original listener back for later user
                // changes.
                instance.onValueChanged = temp;
            });
        }
		private static Toggle.ToggleEvent emptyToggleEvent = new Toggle.ToggleEvent();
        public static void SetValue(this UnityEngine.UI.Toggle instance, bool value)
        {
            Misc.RunInMainThread(()=>
            {
                var temp = instance.onValueChanged;
                instance.onValueChanged = emptyToggleEvent;
                instance.isOn = value;
                instance.onValueChanged = temp;
            });
        }
		private static InputField.OnChangeEvent emptyInputFieldEvent = new InputField.OnChangeEvent();
        public static void SetValue(this UnityEngine.UI.InputField instance, string value)
        {
            Misc.RunInMainThread(()=>
            {
                var temp = instance.onValueChanged;
                instance.onValueChanged = emptyInputFieldEvent;
                // Validation is detached too, so the text is stored exactly as given instead of
                // being filtered character by character.
                var validateInput = instance.onValidateInput;
                instance.onValidateInput = null;
                instance.text = value;
                instance.onValueChanged = temp;
                instance.onValidateInput = validateInput;
            });
        }
		private static Dropdown.DropdownEvent emptyDropdownEvent = new Dropdown.DropdownEvent();
        /// <summary>
        /// The value is an option index, and assigning it updates the shown caption without
        /// invoking listeners.
        /// </summary>
        public static void SetValue(this UnityEngine.UI.Dropdown instance, int value)
        {
            Misc.RunInMainThread(()=>
            {
                var temp = instance.onValueChanged;
                instance.onValueChanged = emptyDropdownEvent;
                instance.value = value;
                instance.onValueChanged = temp;
            });
        }
		private static TMPro.TMP_InputField.OnChangeEvent  emptyTMPInputFieldEvent = new TMP_InputField.OnChangeEvent();
        /// <summary>
        /// Unlike the InputField version, onValidateInput stays attached here.
        /// </summary>
        public static void SetValue(this TMPro.TMP_InputField instance, string value)
        {
            Misc.RunInMainThread(()=>
            {
                var temp = instance.onValueChanged;
                instance.onValueChanged = emptyTMPInputFieldEvent;
                instance.text = value;
                instance.onValueChanged = temp;
            });
        }
        private static SwitchEvent emptySwitchEvent = new SwitchEvent();
        /// <summary>
        /// UIWidgets.Switch exposes OnValueChanged and IsOn, but the same swap applies.
        /// </summary>
        public static void SetValue(this UIWidgets.Switch instance, bool value)
        {
            Misc.RunInMainThread(()=>
            {
                var temp = instance.OnValueChanged;
                instance.OnValueChanged = emptySwitchEvent;
                instance.IsOn = value;
                instance.OnValueChanged = temp;
            });
        }
    }
}
