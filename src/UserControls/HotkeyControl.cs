/*
 * Turns the next key press or non-left mouse button into a KeyData and stores it in the Hotkey of
 * the current MouseKeyboardHotkey, replacing whatever was there. ProcessKeyEventArgs saves the key
 * message's lParam before the KeyDown handler runs, because the handler needs it to tell the left
 * modifier from the right one. Paint draws HotkeyText inside a border. Both the border colour and
 * the empty-state prompt depend on focus, so focus changes trigger a repaint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DuckerLibrary;

namespace UserControls
{
    /// <summary>
    /// Records a key with the modifiers held, or a mouse button, into Hotkey and shows it as text.
    /// A left click only takes the focus, so the left button is never recorded.
    /// </summary>
    public class HotkeyControl : UserControl
    {
        public HotkeyControl()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
            // Without Selectable the control could not take the focus that MouseDown requests, so
            // it would get no key events.
            this.SetStyle(ControlStyles.Selectable, true);
        }

        public MouseKeyboardHotkey Hotkey
        {
            get
            {
                return _hotkey;
            }
            set
            {
                // Later presses are recorded into this object.
                _hotkey = value;
                this.Invalidate();
            }
        }

        // every key, Tab and the arrows too, is a hotkey here rather than a dialog key
        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        // the global hook reports sided modifier keys, so a bare Ctrl, Shift or Alt is recorded
        // with its side, read from the key message's scan code and extended flag
        protected override bool ProcessKeyEventArgs(ref Message m)
        {
            // The base call raises KeyDown, so the value has to be stored before it for the
            // handler to see this message's flags.
            _keyLParam = (long)m.LParam;
            return base.ProcessKeyEventArgs(ref m);
        }

        private void HotkeyControl_KeyDown(object sender, KeyEventArgs e)
        {
            KeyData kd = new KeyData();
            // A bare modifier is stored as its sided key with no Modifiers. Any other key keeps
            // the modifiers that are held. Holding Ctrl and pressing A first records Left Ctrl or
            // Right Ctrl, then replaces it with Control plus A, shown as "Ctrl + A".
            if (e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.Menu)
            {
                kd.Key = SidedModifier(e.KeyCode, _keyLParam);
            }
            else
            {
                kd.Key = e.KeyCode;
                kd.Modifiers = e.Modifiers;
            }
            // Cleared after use, so a later KeyDown cannot reuse this message's bits.
            _keyLParam = 0;
            // A fresh KeyData means a key never keeps an earlier mouse button, and the reverse.
            _hotkey.Hotkey = kd;
            e.Handled = true;
            // Stops a KeyPress character from following the recorded key.
            e.SuppressKeyPress = true;
            this.Invalidate();
        }

        private static Keys SidedModifier(Keys key, long lParam)
        {
            // Bits 16 to 23 of the key message's lParam hold the scan code.
            int scan = (int)((lParam >> 16) & 0xFF);
            bool right;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono on X11 passes the X key code as scan code (right Ctrl 105, right Alt 108,
                // right Shift 62) and marks every Ctrl and Alt as extended
                right = scan == 105 || scan == 108 || scan == 62;
            }
            else
            {
                // Windows marks the right Ctrl and Alt as extended (bit 24); the right Shift has scan code 0x36
                right = (lParam & 0x1000000) != 0 || scan == 0x36;
            }
            switch (key)
            {
                case Keys.ControlKey:
                    return right ? Keys.RControlKey : Keys.LControlKey;
                case Keys.Menu:
                    return right ? Keys.RMenu : Keys.LMenu;
                // Only ShiftKey reaches this branch, because KeyDown passes only the three
                // modifier keys.
                default:
                    return right ? Keys.RShiftKey : Keys.LShiftKey;
            }
        }

        private void HotkeyControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Focus is taken first, so key presses go to this control after any click. A left
            // click does nothing else.
            this.Focus();
            if (e.Button != MouseButtons.Left)
            {
                KeyData kd = new KeyData();
                kd.MouseButtons = e.Button;
                _hotkey.Hotkey = kd;
                this.Invalidate();
            }
        }

        private string HotkeyText()
        {
            KeyData kd = _hotkey.Hotkey;
            // A mouse button takes precedence over any key. Buttons missing from the table fall
            // back to their enum name followed by " mouse button".
            if (kd.MouseButtons != MouseButtons.None)
            {
                return _buttonNames.ContainsKey(kd.MouseButtons) ? _buttonNames[kd.MouseButtons] : kd.MouseButtons + " mouse button";
            }
            if (kd.Key == Keys.None)
            {
                // The empty prompt changes with focus, which is why the focus handler repaints.
                return this.Focused ? "Press a key or a mouse button" : "Click here to set a hotkey";
            }
            List<string> parts = new List<string>();
            // Modifiers are always listed as Ctrl, Shift, Alt in that order before the key:
            // Control and Shift with F5 gives "Ctrl + Shift + F5".
            if ((kd.Modifiers & Keys.Control) == Keys.Control)
            {
                parts.Add("Ctrl");
            }
            if ((kd.Modifiers & Keys.Shift) == Keys.Shift)
            {
                parts.Add("Shift");
            }
            if ((kd.Modifiers & Keys.Alt) == Keys.Alt)
            {
                parts.Add("Alt");
            }
            parts.Add(_keyNames.ContainsKey(kd.Key) ? _keyNames[kd.Key] : kd.Key.ToString());
            return string.Join(" + ", parts);
        }

        private void HotkeyControl_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.Clear(SystemColors.Window);
            // The width and height are one less than the client size, so the right and bottom
            // edges of the border fall inside the client area.
            Rectangle border = new Rectangle(0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
            using (Pen p = new Pen(this.Focused ? Color.FromArgb(0, 120, 215) : Color.DarkGray))
            {
                e.Graphics.DrawRectangle(p, border);
            }
            // Grey text marks the prompt shown when neither a key nor a mouse button is recorded.
            Color text = _hotkey.Hotkey.Key == Keys.None && _hotkey.Hotkey.MouseButtons == MouseButtons.None ? SystemColors.GrayText : SystemColors.WindowText;
            TextRenderer.DrawText(e.Graphics, HotkeyText(), this.Font, new Rectangle(4, 0, this.ClientSize.Width - 8, this.ClientSize.Height), text, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }

        private void HotkeyControl_FocusChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        private static Dictionary<MouseButtons, string> _buttonNames = new Dictionary<MouseButtons, string>
        {
            { MouseButtons.Right, "Right mouse button" },
            { MouseButtons.Middle, "Middle mouse button" },
            { MouseButtons.XButton1, "Mouse button 4" },
            { MouseButtons.XButton2, "Mouse button 5" }
        };

        /// <summary>
        /// These names cover each sided key that SidedModifier can return. Other keys show their
        /// enum name.
        /// </summary>
        private static Dictionary<Keys, string> _keyNames = new Dictionary<Keys, string>
        {
            { Keys.LControlKey, "Left Ctrl" },
            { Keys.RControlKey, "Right Ctrl" },
            { Keys.LShiftKey, "Left Shift" },
            { Keys.RShiftKey, "Right Shift" },
            { Keys.LMenu, "Left Alt" },
            { Keys.RMenu, "Right Alt" }
        };

        private MouseKeyboardHotkey _hotkey = new MouseKeyboardHotkey();
        private long _keyLParam;
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // HotkeyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "HotkeyControl";
            this.Size = new System.Drawing.Size(248, 20);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.HotkeyControl_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HotkeyControl_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.HotkeyControl_MouseDown);
            this.GotFocus += new System.EventHandler(this.HotkeyControl_FocusChanged);
            this.LostFocus += new System.EventHandler(this.HotkeyControl_FocusChanged);
            this.ResumeLayout(false);

        }
    }
}
