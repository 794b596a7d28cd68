// Stand-in for InControl's enums (Key, InputControlType, BindingSourceType, ...). Key names are those of
// UnityEngine.KeyCode, so a key binding reads the stand-in keyboard by name.
namespace InControl
{
    /// <summary>
    /// Fewer keys than InControl's Key, which also has Shift and Control.
    /// </summary>
    public enum Key
    {
        None, Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        BackQuote, Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash, Semicolon, Quote, Return,
        Comma, Period, Slash, Space, Insert, Delete, Home, End, PageUp, PageDown,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadPeriod,
    }

    /// <summary>
    /// A subset of InControl's InputControlType, which also has left-stick controls.
    /// </summary>
    public enum InputControlType
    {
        None, Action1, Action2, Action3, Action4, Back, Start, View, Menu,
        DPadUp, DPadDown, DPadLeft, DPadRight, LeftTrigger, RightTrigger,
        RightStickButton, RightStickUp, RightStickDown, RightStickLeft, RightStickRight,
    }

    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource }

    public enum BindingSourceRejectionType { None, DuplicateBindingOnAction, DuplicateBindingOnActionSet }

    public enum InputDeviceClass { Unknown, Controller }
}
