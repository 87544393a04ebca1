/*
 * Registers system-wide hotkeys through the Win32 RegisterHotKey call against a hidden
 * NativeWindow and reports them through KeyPressed. Each registration takes the next id, counting
 * up from 1. UnregisterAll and Dispose walk the ids back down to 1, and UnregisterAll also resets
 * the counter so ids start over. The inner window decodes WM_HOTKEY messages and raises its own
 * event, which the outer class raises again with itself as sender.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DuckerLibrary
{
    public sealed class KeyboardHook : IDisposable
    {
        private Window _window = new Window();

        private int _currentId;

        public KeyboardHook()
        {
            _window.KeyPressed += delegate (object sender, KeyPressedEventArgs args)
            {
                if (KeyPressed != null)
                {
                    KeyPressed(this, args);
                }
            };
        }

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public bool RegisterHotKey(ModifierKeys modifier, Keys key)
        {
            // The counter goes up even when registration fails, so UnregisterAll still covers
            // every id handed out.
            _currentId = _currentId + 1;
            if (!RegisterHotKey(_window.Handle, _currentId, (uint)modifier, (uint)key))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void UnregisterAll()
        {
            for (int i = _currentId; i > 0; i--)
            {
                UnregisterHotKey(_window.Handle, i);
            }
            _currentId = 0;
        }

        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        public void Dispose()
        {
            for (int i = _currentId; i > 0; i--)
            {
                UnregisterHotKey(_window.Handle, i);
            }

            _window.Dispose();
        }

        private class Window : NativeWindow, IDisposable
        {
            private static int WM_HOTKEY = 0x0312;

            public Window()
            {
                // A default CreateParams has no visible style, so the window is never shown and
                // only receives messages.
                this.CreateHandle(new CreateParams());
            }

            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);

                if (m.Msg == WM_HOTKEY)
                {
                    // In a WM_HOTKEY message, lParam carries the modifier flags in its low word
                    // and the virtual-key code in its high word.
                    Keys key = (Keys)(((int)m.LParam >> 16) & 0xFFFF);
                    ModifierKeys modifier = (ModifierKeys)((uint)m.LParam & 0xFFFF);

                    if (KeyPressed != null)
                    {
                        KeyPressed(this, new KeyPressedEventArgs(modifier, key));
                    }
                }
            }

            public event EventHandler<KeyPressedEventArgs> KeyPressed;

            /// <summary>
            /// Destroys the window handle, after which no more hotkey messages arrive.
            /// </summary>
            public void Dispose()
            {
                DestroyHandle();
            }
        }
    }

    public class KeyPressedEventArgs : EventArgs
    {
        private ModifierKeys _modifier;
        private Keys _key;

        internal KeyPressedEventArgs(ModifierKeys modifier, Keys key)
        {
            _modifier = modifier;
            _key = key;
        }

        public ModifierKeys Modifier
        {
            get { return _modifier; }
        }

        public Keys Key
        {
            get { return _key; }
        }
    }
}
