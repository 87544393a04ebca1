/*
 * Turns global mouse and keyboard input into the app's hotkey events. Start attaches to a
 * MouseKeyboardHook, and every press is checked against each binding in
 * Settings.MouseKeyboardHotkeys. Matches raise ToggleOnOffEvent, DuckHotkeyPressedEvent,
 * DuckingChangedEvent or LoadTemplateEvent. The Duck effect is a hold: a press sets
 * DuckHotkeyPressed and the matching release clears it, while ToggleDuck flips a stored state on
 * each press. Settings must be assigned before Start, because every handler reads
 * _set.MouseKeyboardHotkeys.
 */
using System;
using System.Windows.Forms;

namespace DuckerLibrary
{
    public class HotkeyHandler
    {
        private MouseKeyboardHook Hook;
        private Settings _set;

        public HotkeyHandler()
        {

        }

        /// <summary>
        /// Does nothing if a hook already exists, so repeated calls don't subscribe twice. Stop
        /// disposes the hook and sets it to null, so Start can build a new one.
        /// </summary>
        public void Start()
        {
            if (Hook == null)
            {
                Hook = new MouseKeyboardHook();
                Hook.KeyDown += HookManager_KeyDown;
                Hook.KeyUp += HookManager_KeyUp;

                Hook.MouseDown += HookManager2_MouseDown;
                Hook.MouseUp += HookManager2_MouseUp;
            }
        }

        public void Stop()
        {
            if (Hook != null)
            {
                Hook.Dispose();
                Hook = null;
            }
        }

        public delegate void ToggleOnOffEventHandler();
        public event ToggleOnOffEventHandler ToggleOnOffEvent;

        public bool OnOff{get; private set;}
        public bool Ducking { get; private set; }

        public delegate void DuckingChangedEventHandler(bool state);
        public event DuckingChangedEventHandler DuckingChangedEvent;

        public bool ToggleDuck { get; private set; }

        public delegate void DuckHotkeyPressedEventHandler(bool state);
        public event DuckHotkeyPressedEventHandler DuckHotkeyPressedEvent;
        public bool DuckHotkeyPressed { get; private set; }

        public delegate void LoadTemplateEventHandler(string templateName);
        public event LoadTemplateEventHandler LoadTemplateEvent;

        public Settings Settings{get{return _set;}set{_set = value;}}
        
        /// <summary>
        /// The switch only sets flags, so however many bindings match, each of the three
        /// flag-driven events fires at most once per press. They fire in the order on/off, duck,
        /// toggle duck. Template effects act inside the loop instead, once per matching binding.
        /// The locals hide the OnOff and ToggleDuck properties, which is why the property is
        /// written as this.ToggleDuck below.
        /// </summary>
        private void HookManager_KeyDown(KeyEventArgs e)
        {
            bool OnOff = false, ToggleDuck = false, Duck = false;
            for (int i = 0; i < _set.MouseKeyboardHotkeys.Count; i++)
            {
                if (KeydataEqualsEvent(_set.MouseKeyboardHotkeys[i].Hotkey, e) || SpecialKeyDataCases(_set.MouseKeyboardHotkeys[i].Hotkey, e, KeyDirection.Down))
                {
                    switch (_set.MouseKeyboardHotkeys[i].Effect)
                    {
                        case HotkeyEffects.OnOff:
                            OnOff = true;
                            break;
                        case HotkeyEffects.Duck:
                            Duck = true;
                            break;
                        case HotkeyEffects.ToggleDuck:
                            ToggleDuck = true;
                            break;
                        case HotkeyEffects.LoadTemplate:
                            // An empty SwapTemplate raises nothing.
                            string template = _set.MouseKeyboardHotkeys[i].SwapTemplate;
                            if (template != "")
                            {
                                LoadSettings(template);
                            }
                            break;
                        case HotkeyEffects.SwapTemplate:
                            // NextTemplate keeps its index on the binding itself, so repeated
                            // presses walk through that binding's list.
                            string next = _set.MouseKeyboardHotkeys[i].NextTemplate(_set.CurrentTemplateName);
                            if (next != "")
                            {
                                LoadSettings(next);
                            }
                            break;
                    }
                }
            }

            if (OnOff)
            {
                if (ToggleOnOffEvent != null)
                {
                    ToggleOnOffEvent();
                }
            }

            if (Duck)
            {
                DuckHotkeyPressed = true;
                if (DuckHotkeyPressedEvent != null)
                {
                    DuckHotkeyPressedEvent(DuckHotkeyPressed);
                }
            }

            if (ToggleDuck)
            {
                // Flipped on each press, not held down; the new state is passed to
                // DuckingChangedEvent.
                this.ToggleDuck = !this.ToggleDuck;
                if (DuckingChangedEvent != null)
                {
                    DuckingChangedEvent(this.ToggleDuck);
                }
            }
        }

        /// <summary>
        /// Only passes the template name to LoadTemplateEvent subscribers; nothing is loaded here.
        /// </summary>
        private void LoadSettings(string result)
        {
            if (LoadTemplateEvent != null)
            {
                LoadTemplateEvent(result);
            }
        }

        /// <summary>
        /// Only Duck bindings are checked, and the first one that matches the released key ends the
        /// hold. Releasing any other key changes nothing.
        /// </summary>
        private void HookManager_KeyUp(KeyEventArgs e)
        {
            bool b = true;
            for (int i = 0; i < _set.MouseKeyboardHotkeys.Count; i++)
            {
                if (_set.MouseKeyboardHotkeys[i].Effect == HotkeyEffects.Duck)
                {
                    if (KeydataEqualsEvent(_set.MouseKeyboardHotkeys[i].Hotkey, e) || SpecialKeyDataCases(_set.MouseKeyboardHotkeys[i].Hotkey, e, KeyDirection.Up))
                    {
                        b = false;
                        break;
                    }
                }
            }

            if (!b)
            {
                DuckHotkeyPressed = false;
                if (DuckHotkeyPressedEvent != null)
                {
                    DuckHotkeyPressedEvent(false);
                }
            }
        }

        /// <summary>
        /// Same as the key-up path, but it matches on the mouse button alone.
        /// </summary>
        private void HookManager2_MouseUp(MouseEventArgs e)
        {
            bool b = true;
            for (int i = 0; i < _set.MouseKeyboardHotkeys.Count; i++)
            {
                if (_set.MouseKeyboardHotkeys[i].Effect == HotkeyEffects.Duck)
                {
                    if (KeydataEqualsEvent(_set.MouseKeyboardHotkeys[i].Hotkey, e))
                    {
                        b = false;
                        break;
                    }
                }
            }

            if (!b)
            {
                DuckHotkeyPressed = false;
                if (DuckHotkeyPressedEvent != null)
                {
                    DuckHotkeyPressedEvent(false);
                }
            }
        }

        /// <summary>
        /// Mirrors the key-down handler for mouse buttons: it matches on the button only and keeps
        /// the same flag-then-raise order.
        /// </summary>
        private void HookManager2_MouseDown(MouseEventArgs e)
        {
            bool OnOff = false, ToggleDuck = false, Duck = false;
            for (int i = 0; i < _set.MouseKeyboardHotkeys.Count; i++)
            {
                if (KeydataEqualsEvent(_set.MouseKeyboardHotkeys[i].Hotkey, e))
                {
                    switch (_set.MouseKeyboardHotkeys[i].Effect)
                    {
                        case HotkeyEffects.OnOff:
                            OnOff = true;
                            break;
                        case HotkeyEffects.Duck:
                            Duck = true;
                            break;
                        case HotkeyEffects.ToggleDuck:
                            ToggleDuck = true;
                            break;
                        case HotkeyEffects.LoadTemplate:
                            string template = _set.MouseKeyboardHotkeys[i].SwapTemplate;
                            if (template != "")
                            {
                                LoadSettings(template);
                            }
                            break;
                        case HotkeyEffects.SwapTemplate:
                            string next = _set.MouseKeyboardHotkeys[i].NextTemplate(_set.CurrentTemplateName);
                            if (next != "")
                            {
                                LoadSettings(next);
                            }
                            break;
                    }
                }
            }

            if (OnOff)
            {
                if (ToggleOnOffEvent != null)
                {
                    ToggleOnOffEvent();
                }
            }

            if (Duck)
            {
                DuckHotkeyPressed = true;
                if (DuckHotkeyPressedEvent != null)
                {
                    DuckHotkeyPressedEvent(true);
                }
            }

            if (ToggleDuck)
            {
                this.ToggleDuck = !this.ToggleDuck;
                if (DuckingChangedEvent != null)
                {
                    DuckingChangedEvent(this.ToggleDuck);
                }
            }
        }

        /// <summary>
        /// A binding without modifiers matches its key whatever modifiers are held, while a binding
        /// with modifiers needs the exact set. So a bare F9 binding also fires on Ctrl+F9, but a
        /// Ctrl+F9 binding does not fire on Ctrl+Shift+F9. Null arguments or an exception give
        /// false.
        /// </summary>
        private bool KeydataEqualsEvent(KeyData kd, KeyEventArgs kea)
        {
            try
            {
                if (kd != null && kea != null)
                {
                    if (kd.Modifiers == Keys.None || kea.Modifiers.Equals(kd.Modifiers))
                    {
                        if (kea.KeyCode.Equals(kd.Key))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// For bindings on a bare modifier key, the right-hand keys also need the event's modifier
        /// flag, while left-hand keys match on key code alone. For chords, key-down needs both the
        /// key and the modifiers to match. Key-up matches the binding's key, or a modifier key
        /// (LShiftKey to RMenu) while the binding's modifiers are held, so releasing any part of
        /// the chord ends the hold.
        /// </summary>
        private bool SpecialKeyDataCases(KeyData kd, KeyEventArgs kea, KeyDirection dir)
        {
            try
            {
                if (kd != null && kea != null)
                {
                    if (kd.Modifiers.Equals(Keys.None))
                    {
                        // L Control
                        if (kd.Key.Equals(Keys.LControlKey) && kea.KeyCode.Equals(Keys.LControlKey))
                        {
                            return true;
                        }
                        // R Control
                        if (kd.Key.Equals(Keys.RControlKey) && kea.KeyCode.Equals(Keys.RControlKey) && kea.Control)
                        {
                            return true;
                        }
                        // L Shift
                        if (kd.Key.Equals(Keys.LShiftKey) && kea.KeyCode.Equals(Keys.LShiftKey))
                        {
                            return true;
                        }
                        // R Shift
                        if (kd.Key.Equals(Keys.RShiftKey) && kea.KeyCode.Equals(Keys.RShiftKey) && kea.Shift)
                        {
                            return true;
                        }
                        // L Alt
                        if (kd.Key.Equals(Keys.LMenu) && kea.KeyCode.Equals(Keys.LMenu))
                        {
                            return true;
                        }
                        // R Alt
                        if (kd.Key.Equals(Keys.RMenu) && kea.KeyCode.Equals(Keys.RMenu) && kea.Alt)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if(dir == KeyDirection.Down)
                        {
                            // On press, a chord needs the exact modifier set as well as the key.
                            if (kd.Modifiers.Equals(kea.Modifiers))
                            {
                                if (kd.Key.Equals(kea.KeyCode))
                                {
                                    return true;
                                }
                            }
                        }

                        if (dir == KeyDirection.Up)
                        {
                            // && binds tighter than ||. This is true on the binding's key alone,
                            // or on any of the six left and right Shift, Control and Alt keys
                            // while exactly the binding's modifiers are flagged.
                            if (kd.Key.Equals(kea.KeyCode) || kd.Modifiers.Equals(kea.Modifiers) && kea.KeyCode >= Keys.LShiftKey && kea.KeyCode <= Keys.RMenu)
                            {
                                return true;
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Only the button is compared, so any modifiers on the binding play no part for mouse
        /// events.
        /// </summary>
        private bool KeydataEqualsEvent(KeyData kd, MouseEventArgs kea)
        {
            try
            {
                if (kd != null && kea != null)
                {
                    if (kea.Button.Equals(kd.MouseButtons))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Selects which rules SpecialKeyDataCases applies, because chords match differently on
        /// press and on release.
        /// </summary>
        private enum KeyDirection
        {
            Up,
            Down
        }
    }
}
