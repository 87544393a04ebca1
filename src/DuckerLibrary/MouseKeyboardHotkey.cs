using System.Windows.Forms;

namespace DuckerLibrary
{
    /// <summary>
    /// A keyboard key with the modifiers held, or a mouse button.
    /// </summary>
    public class KeyData
    {
        public Keys Key { get; set; } = Keys.None;
        public Keys Modifiers { get; set; } = Keys.None;
        public MouseButtons MouseButtons { get; set; } = MouseButtons.None;
    }

    public class MouseKeyboardHotkey : HotkeyBase
    {
        public KeyData Hotkey { get; set; } = new KeyData();
    }
}
