using System;

namespace DuckerLibrary
{
    public enum HotkeyEffects { Duck, OnOff, ToggleDuck, LoadTemplate, SwapTemplate }

    public enum HotkeyResult { None, True, False }

    public enum HotkeySource { None, Controller, KeyboardOrMouse }

    /// <summary>
    /// Controller input kinds, directions and comparisons used by ControllerHotkey and XInput2.
    /// </summary>
    public enum Type { Button, DPad, ThumbStick, Trigger }

    public enum Direction { Left, Right, Up, Down }

    public enum Button { A, B, X, Y, Start, Back, LeftStick, RightStick, LeftShoulder, RightShoulder, Guide }

    public enum ButtonState { Pressed, Released }

    public enum StickDirection { Horizontal, Vertical }

    public enum Comparator { LessThan, GreaterThan, Equal, LessOrEqual, GreaterOrEqual }

    /// <summary>
    /// The fsModifiers flags of user32's RegisterHotKey, also found in the low word of WM_HOTKEY's lParam.
    /// </summary>
    [Flags]
    public enum ModifierKeys : uint
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }
}
