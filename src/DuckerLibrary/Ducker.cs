/*
 * Runs a background loop that ducks and restores audio session and microphone volumes based on
 * triggers from hotkeys, game controllers, playback managers and microphone levels. Initialize
 * enumerates playback and capture devices and then loads the settings file and its default
 * template. InitializePhase2 hands those settings to the hotkey handler and starts controller
 * polling, and Start launches the worker that calls Tick about every 10 ms. Endpoint notifications
 * add or remove devices while running, and they take the same lock on _asmList that Tick holds.
 * SetFilePath must come before Initialize, and Initialize before InitializePhase2, because
 * SetSettings replaces the Settings object the hotkey handler is given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;

namespace DuckerLibrary
{
    public class Ducker
    {

        public delegate void NewSessionEventHandler(DuckerASC newSession);
        public delegate void ProcessClosedEventHandler(DuckerASC Session);
        public delegate void NewMicrophoneEventHandler(Microphone newMicrophone);
        public delegate void DuckingChangedEventHandler(bool state);
        public delegate void TemplateLoadedEventHandler(string templateName);
        public delegate void ThreadStoppedEventHandler();
        /// <summary>
        /// The argument is either a DuckerASM or a Microphone, so subscribers must check its type
        /// before using it.
        /// </summary>
        public delegate void DeviceRemovedEventHandler(object device); // this is so we can have one handler for removed devices

        public event NewSessionEventHandler NewSession;
        public event NewMicrophoneEventHandler NewMicrophone;
        public event ProcessClosedEventHandler ProcessClosed;
        public event DuckingChangedEventHandler DuckingChanged;
        public event TemplateLoadedEventHandler TemplateLoaded;
        public event ThreadStoppedEventHandler ThreadStopped;
        public event DeviceRemovedEventHandler DeviceRemoved;

        /// <summary>
        /// Holds one entry per active capture device; entries are added and removed only inside the
        /// lock on _asmList, so Tick never sees the list change mid-pass.
        /// </summary>
        private List<Microphone> _microphones = new List<Microphone>();
        /// <summary>
        /// Holds one manager per active playback device and doubles as the lock object guarding
        /// both device lists.
        /// </summary>
        private List<DuckerASM> _asmList = new List<DuckerASM>();

        private string _settingsPath = "";
        private string _fileName = "";
        /// <summary>
        /// Replaced wholesale by SetSettings during Initialize, so anything holding the earlier
        /// instance keeps a stale object.
        /// </summary>
        private Settings _set = new Settings(true);

        private MMDeviceEnumerator _enum = null;
        private NotificationClient _notificationClient = null;

        /// <summary>
        /// Master switch: when false, Tick still runs device logic and fade-in but skips the Duck
        /// calls.
        /// </summary>
        private bool _ducking = true;
        /// <summary>
        /// Set both by the keyboard hotkey handler and by controller hotkeys; while true, Tick adds
        /// the trigger duck function on every pass.
        /// </summary>
        bool _duckHotkeyPressed = false;
        /// <summary>
        /// Latched ducking: stays on until cleared by the hotkey handler or flipped again by a
        /// controller ToggleDuck.
        /// </summary>
        bool _toggleDuck = false;
        BackgroundWorker bgw = new BackgroundWorker();
        private HotkeyHandler hotkeyHandler = new HotkeyHandler();
        NameChangeEventProvider _ncep = null;
        /// <summary>
        /// Created on the first call to SetControllerSupport(true) and kept afterwards, so its
        /// handlers are subscribed only once.
        /// </summary>
        XInput2 _xInput = null;
        /// <summary>
        /// SetSettings reads these two fields and SaveSettings writes to them, so set them before
        /// Initialize.
        /// </summary>
        public void SetFilePath(string path, string filename)
        {
            _settingsPath = path;
            _fileName = filename;
        }
        public Settings Settings
        {
            get { return _set; }
            set { _set = value; }
        }

        /// <summary>
        /// Wires the worker loop and registers for endpoint state notifications; a registration
        /// failure is only logged, and the object still works, but then devices plugged or removed
        /// later are not tracked.
        /// </summary>
        public Ducker()
        {
            bgw.WorkerSupportsCancellation = true;
            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            _enum = new MMDeviceEnumerator();
            _notificationClient = new NotificationClient();

            if (_enum != null && _notificationClient != null)
            {
                try
                {
                    _enum.RegisterEndpointNotificationCallback(_notificationClient);
                    _notificationClient.OnDeviceStateChangedEvent += OnDeviceStateChangedEvent;
                }
                catch (Exception err)
                {
                    Logger.Log.AddEntry("Nofitication callback registration error: " + err.Message);
                }
            }
            else
            {
                Logger.Log.AddEntry("ERROR: notificationClient");
            }
        }

        /// <summary>
        /// Runs on the notification thread. Removal searches playback managers first and returns on
        /// a match, so microphones are searched only when no playback device has that id.
        /// DeviceRemoved is raised before Dispose so handlers can still read the object. On Active,
        /// both SetPlayback and SetMics are tried; each checks the device's DataFlow, so only one
        /// of them adds it. Their NewSession and NewMicrophone events fire while the lock is held.
        /// </summary>
        private void OnDeviceStateChangedEvent(string deviceId, DeviceState newState)
        {
            // not while Tick walks the device lists
            lock (_asmList)
            {
                switch (newState)
                {
                    case DeviceState.Disabled:
                    case DeviceState.NotPresent:
                    case DeviceState.Unplugged:
                        {
                            for (int i = 0; i < _asmList.Count; i++)
                            {
                                if (_asmList[i].ID == deviceId)
                                {
                                    DeviceRemoved?.Invoke(_asmList[i]);
                                    _asmList[i].Dispose();
                                    _asmList.RemoveAt(i);
                                    return;
                                }
                            }

                            for (int i = 0; i < _microphones.Count; i++)
                            {
                                if (_microphones[i].ID == deviceId)
                                {
                                    DeviceRemoved?.Invoke(_microphones[i]);
                                    _microphones[i].Dispose();
                                    _microphones.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        break;
                    default:
                        if (newState == DeviceState.Active)
                        {
                            SetPlayback(deviceId);
                            SetMics(deviceId);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// RunWorkerAsync throws when the worker is already running, so the IsBusy check makes
        /// repeated Start calls harmless.
        /// </summary>
        public void Start()
        {
            if (!bgw.IsBusy)
            {
                bgw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Cancellation is cooperative: the loop exits after its current Tick and sleep, and
        /// ThreadStopped fires afterwards. Controller polling and endpoint notifications keep
        /// running; UnRegister stops those.
        /// </summary>
        public void Stop()
        {
            hotkeyHandler.Stop();
            if (bgw.IsBusy)
            {
                bgw.CancelAsync();
            }
        }

        /// <summary>
        /// Devices are enumerated before the settings load so that LoadDefaults and the default
        /// template apply to them. Errors are logged inside each step, and the result is always
        /// true.
        /// </summary>
        public bool Initialize() // do it all
        {
            SetPlayback();
            SetMics();
            SetSettings();

            return true;
        }

        /// <summary>
        /// Must follow Initialize, since it hands the hotkey handler the Settings object that
        /// SetSettings created. Controller polling is turned on or off according to the loaded
        /// ControllerSupport value.
        /// </summary>
        public void InitializePhase2()
        {
            hotkeyHandler.Settings = _set;
            hotkeyHandler.Start();
            hotkeyHandler.DuckHotkeyPressedEvent += HotkeyHandler_DuckHotkeyPressedEvent;
            hotkeyHandler.DuckingChangedEvent += HotkeyHandler_DuckingChangedEvent;
            hotkeyHandler.LoadTemplateEvent += HotkeyHandler_LoadTemplateEvent;
            hotkeyHandler.ToggleOnOffEvent += HotkeyHandler_ToggleOnOffEvent;

            _ncep = new NameChangeEventProvider();
            if (_ncep != null)
            {
                _ncep.NameChanged += _ncep_NameChanged;
            }
            SetControllerSupport(_set.ControllerSupport);
        }

        /// <summary>
        /// Starts or stops polling the game controllers for Settings.ControllerHotkeys
        /// </summary>
        public void SetControllerSupport(bool on)
        {
            // The flag is stored before branching, so the setting reflects the request even when
            // no controller object exists yet.
            _set.ControllerSupport = on;
            if (on && _xInput == null)
            {
                _xInput = new XInput2();
                _xInput.DPadChanged += _xInput_DPadChanged;
                _xInput.ButtonChanged += _xInput_ButtonChanged;
                _xInput.ThumbStickChanged += _xInput_ThumbStickChanged;
                _xInput.TriggerChanged += _xInput_TriggerChanged;
            }
            else if (on)
            {
                _xInput.Start();
            }
            else if (_xInput != null)
            {
                _xInput.Stop();
            }
        }

        /// <summary>
        /// An exception thrown from Tick also ends up here, because it completes the worker, so
        /// ThreadStopped fires for errors as well as for Stop.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (ThreadStopped != null)
            {
                ThreadStopped();
            }
        }

        /// <summary>
        /// Cancellation is checked only between ticks; the 10 ms sleep caps the loop at roughly 100
        /// ticks per second.
        /// </summary>
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!bgw.CancellationPending)
            {
                Tick();
                Thread.Sleep(10);
            }
            e.Cancel = true;
        }

        /// <summary>
        /// Flips the master switch and always reports the new value, unlike HotkeyActivator, which
        /// reports only real changes.
        /// </summary>
        private void HotkeyHandler_ToggleOnOffEvent()
        {
            Ducking = !Ducking;
            if (DuckingChanged != null)
                DuckingChanged(Ducking);
        }

        private void HotkeyHandler_LoadTemplateEvent(string templateName)
        {
            LoadSettings(templateName);
        }

        private void HotkeyHandler_DuckingChangedEvent(bool state)
        {
            _toggleDuck = state;
        }

        private void HotkeyHandler_DuckHotkeyPressedEvent(bool state)
        {
            _duckHotkeyPressed = state;
        }

        /// <summary>
        /// Controller input changer
        /// </summary>
        private void HotkeyStateChanger(ControllerHotkey ch, HotkeyResult hr2, ref HotkeyResult hrDuck, ref HotkeyResult hrOnOff, ref HotkeyResult hrToggleDuck, ref HotkeyResult hrLoadTemplate, ref HotkeyResult hrSwapTemplate, ref string loadTemplate, ref string swapTemplate)
        {
            if (ch.Effect == HotkeyEffects.Duck)
            {
                if (hr2 == HotkeyResult.True)
                {
                    hrDuck = HotkeyResult.True;
                }
                else if (hr2 == HotkeyResult.False && hrDuck != HotkeyResult.True)
                {
                    hrDuck = HotkeyResult.False;
                }
            }
            else if (ch.Effect == HotkeyEffects.OnOff)
            {
                if (hr2 == HotkeyResult.True)
                {
                    hrOnOff = HotkeyResult.True;
                }
                else if (hr2 == HotkeyResult.False && hrOnOff != HotkeyResult.True)
                {
                    hrOnOff = HotkeyResult.False;
                }
            }
            else if (ch.Effect == HotkeyEffects.ToggleDuck)
            {
                if (hr2 == HotkeyResult.True)
                {
                    hrToggleDuck = HotkeyResult.True;
                }
                else if (hr2 == HotkeyResult.False && hrToggleDuck != HotkeyResult.True)
                {
                    hrToggleDuck = HotkeyResult.False;
                }
            }
            else if (ch.Effect == HotkeyEffects.LoadTemplate)
            {
                if (hr2 == HotkeyResult.True)
                {
                    loadTemplate = ch.SwapTemplate;
                    hrLoadTemplate = HotkeyResult.True;
                }
                else if (hr2 == HotkeyResult.False && hrLoadTemplate != HotkeyResult.True)
                {
                    hrLoadTemplate = HotkeyResult.False;
                }
            }
            else if (ch.Effect == HotkeyEffects.SwapTemplate)
            {
                if (hr2 == HotkeyResult.True)
                {
                    swapTemplate = ch.NextTemplate(_set.CurrentTemplateName);
                    hrSwapTemplate = HotkeyResult.True;
                }
                else if (hr2 == HotkeyResult.False && hrSwapTemplate != HotkeyResult.True)
                {
                    hrSwapTemplate = HotkeyResult.False;
                }
            }
        }
        /// <summary>
        /// Applies the merged results once per input event; None leaves each state untouched. Duck
        /// sets the held state, ToggleDuck flips the latch on each True, and OnOff sets Ducking
        /// directly, raising DuckingChanged only on an actual change. Load runs before Swap, so
        /// when both are True the swap target ends up loaded.
        /// </summary>
        public void HotkeyActivator(HotkeyResult hrDuck, HotkeyResult hrOnOff, HotkeyResult hrToggleDuck, HotkeyResult hrLoadTemplate, HotkeyResult hrSwapTemplate, string loadTemplate, string swapTemplate)
        {
            if (hrDuck == HotkeyResult.True)
            {
                _duckHotkeyPressed = true;
            }
            else if (hrDuck == HotkeyResult.False)
            {
                _duckHotkeyPressed = false;
            }
            if (hrToggleDuck == HotkeyResult.True)
            {
                _toggleDuck = !_toggleDuck;
            }
            if (hrOnOff == HotkeyResult.True)
            {
                if (!Ducking)
                {
                    Ducking = true;
                    if (DuckingChanged != null)
                        DuckingChanged(Ducking);
                }
            }
            else if (hrOnOff == HotkeyResult.False)
            {
                if (Ducking)
                {
                    Ducking = false;
                    if (DuckingChanged != null)
                        DuckingChanged(Ducking);
                }
            }
            if (hrLoadTemplate == HotkeyResult.True)
            {
                LoadSettings(loadTemplate);
            }
            if (hrSwapTemplate == HotkeyResult.True)
            {                
                LoadSettings(swapTemplate);
            }
        }
        /// <summary>
        /// Every controller event starts with all accumulators at None, runs each configured
        /// controller hotkey through its checker and the merge, and then applies the combined
        /// result once. The button, thumbstick and trigger handlers below work the same way with a
        /// different checker.
        /// </summary>
        public void _xInput_DPadChanged(int controller, Direction button, ButtonState state)
        {
            Logger.Log.AddEntry(string.Format("Controller: {0}, DPad {1} {2}", controller, button, state));
            HotkeyResult hrDuck = HotkeyResult.None;
            HotkeyResult hrOnOff = HotkeyResult.None;
            HotkeyResult hrToggleDuck = HotkeyResult.None;
            HotkeyResult hrLoadTemplate = HotkeyResult.None;
            HotkeyResult hrSwapTemplate = HotkeyResult.None;
            HotkeyResult hr2 = HotkeyResult.None;
            string loadTemplate = "";
            string swapTemplate = "";

            for (int i = 0; i < _set.ControllerHotkeys.Count; i++)
            {
                hr2 = DPadChecker(controller, button, state, _set.ControllerHotkeys[i]);
                HotkeyStateChanger(_set.ControllerHotkeys[i], hr2, ref hrDuck, ref hrOnOff, ref hrToggleDuck, ref hrLoadTemplate, ref hrSwapTemplate, ref loadTemplate, ref swapTemplate);
            }
            HotkeyActivator(hrDuck, hrOnOff, hrToggleDuck, hrLoadTemplate, hrSwapTemplate, loadTemplate, swapTemplate);
        }

        /// <summary>
        /// Same merge as the DPad handler, with ButtonChecker selecting the Button-type hotkeys.
        /// </summary>
        public void _xInput_ButtonChanged(int controller, Button button, ButtonState state)
        {
            Logger.Log.AddEntry(string.Format("Controller: {0}, Button {1} {2}", controller, button, state));
            HotkeyResult hrDuck = HotkeyResult.None;
            HotkeyResult hrOnOff = HotkeyResult.None;
            HotkeyResult hrToggleDuck = HotkeyResult.None;
            HotkeyResult hrLoadTemplate = HotkeyResult.None;
            HotkeyResult hrSwapTemplate = HotkeyResult.None;
            HotkeyResult hr2 = HotkeyResult.None;
            string loadTemplate = "";
            string swapTemplate = "";

            for (int i = 0; i < _set.ControllerHotkeys.Count; i++)
            {
                hr2 = ButtonChecker(controller, button, state, _set.ControllerHotkeys[i]);
                HotkeyStateChanger(_set.ControllerHotkeys[i], hr2, ref hrDuck, ref hrOnOff, ref hrToggleDuck, ref hrLoadTemplate, ref hrSwapTemplate, ref loadTemplate, ref swapTemplate);
            }
            HotkeyActivator(hrDuck, hrOnOff, hrToggleDuck, hrLoadTemplate, hrSwapTemplate, loadTemplate, swapTemplate);
        }

        /// <summary>
        /// Same merge, with ThumbStickChecker; each stick movement event re-evaluates every
        /// ThumbStick hotkey.
        /// </summary>
        public void _xInput_ThumbStickChanged(int controller, Direction stick, float x, float y)
        {
            Logger.Log.AddEntry(string.Format("Controller: {0}, {1} ThumbStick x: {2}, y: {3}", controller, stick, x, y));
            HotkeyResult hrDuck = HotkeyResult.None;
            HotkeyResult hrOnOff = HotkeyResult.None;
            HotkeyResult hrToggleDuck = HotkeyResult.None;
            HotkeyResult hrLoadTemplate = HotkeyResult.None;
            HotkeyResult hrSwapTemplate = HotkeyResult.None;
            HotkeyResult hr2 = HotkeyResult.None;
            string loadTemplate = "";
            string swapTemplate = "";

            for (int i = 0; i < _set.ControllerHotkeys.Count; i++)
            {
                hr2 = ThumbStickChecker(controller, stick, x, y, _set.ControllerHotkeys[i]);
                HotkeyStateChanger(_set.ControllerHotkeys[i], hr2, ref hrDuck, ref hrOnOff, ref hrToggleDuck, ref hrLoadTemplate, ref hrSwapTemplate, ref loadTemplate, ref swapTemplate);
            }

            HotkeyActivator(hrDuck, hrOnOff, hrToggleDuck, hrLoadTemplate, hrSwapTemplate, loadTemplate, swapTemplate);
        }

        /// <summary>
        /// Same merge, with TriggerChecker deciding each Trigger-type hotkey from the analogue
        /// value.
        /// </summary>
        public void _xInput_TriggerChanged(int controller, Direction side, float value)
        {
            Logger.Log.AddEntry(string.Format("Controller: {0}, {1} Trigger: {2}", controller, side, value));
            HotkeyResult hrDuck = HotkeyResult.None;
            HotkeyResult hrOnOff = HotkeyResult.None;
            HotkeyResult hrToggleDuck = HotkeyResult.None;
            HotkeyResult hrLoadTemplate = HotkeyResult.None;
            HotkeyResult hrSwapTemplate = HotkeyResult.None;
            HotkeyResult hr2 = HotkeyResult.None;
            string loadTemplate = "";
            string swapTemplate = "";

            for (int i = 0; i < _set.ControllerHotkeys.Count; i++)
            {
                hr2 = TriggerChecker(controller, side, value, _set.ControllerHotkeys[i]);
                HotkeyStateChanger(_set.ControllerHotkeys[i], hr2, ref hrDuck, ref hrOnOff, ref hrToggleDuck, ref hrLoadTemplate, ref hrSwapTemplate, ref loadTemplate, ref swapTemplate);
            }

            HotkeyActivator(hrDuck, hrOnOff, hrToggleDuck, hrLoadTemplate, hrSwapTemplate, loadTemplate, swapTemplate);
        }
        /// <summary>
        /// Hotkeys of another input type return None, so they do not touch any accumulator in
        /// HotkeyStateChanger.
        /// </summary>
        private HotkeyResult DPadChecker(int controller, Direction button, ButtonState state, ControllerHotkey hotkey)
        {
            if (hotkey.HotkeyType == Type.DPad)
            {
                return hotkey.CheckDPad(controller, button, state);
            }
            return HotkeyResult.None;
        }

        /// <summary>
        /// Returns None for non-Button hotkeys, so only Button hotkeys affect the result of a
        /// button event.
        /// </summary>
        private HotkeyResult ButtonChecker(int controller, Button button, ButtonState state, ControllerHotkey hotkey)
        {
            if (hotkey.HotkeyType == Type.Button)
            {
                return hotkey.CheckButton(controller, button, state);
            }
            return HotkeyResult.None;
        }

        /// <summary>
        /// Returns None for non-ThumbStick hotkeys.
        /// </summary>
        private HotkeyResult ThumbStickChecker(int controller, Direction dir, float x, float y, ControllerHotkey hotkey)
        {
            if (hotkey.HotkeyType == Type.ThumbStick)
            {
                return hotkey.CheckThumbStick(controller, dir, x, y);
            }
            return HotkeyResult.None;
        }

        /// <summary>
        /// Returns None for non-Trigger hotkeys.
        /// </summary>
        private HotkeyResult TriggerChecker(int controller, Direction dir, float value, ControllerHotkey hotkey)
        {
            if (hotkey.HotkeyType == Type.Trigger)
            {
                return hotkey.CheckTrigger(controller, dir, value);
            }
            return HotkeyResult.None;
        }

        /// <summary>
        /// Clears the name and empties the working copy in place; the saved templates in the
        /// dictionary are untouched, and devices keep their current settings until something else
        /// is loaded.
        /// </summary>
        public void ClearCurrentTemplate()
        {
            _set.CurrentTemplateName = "";
            _set.RealCurrentTemplate.Clear();
        }
        /// <summary>
        /// Loads the settings file into the main settings object
        /// </summary>
        private void SetSettings()
        {
            // Replaces the settings object, resets every device to defaults, and then applies the
            // default template. An empty DefaultTemplate name only logs "No setting selected."
            _set = SaveLoad.LoadSettings(_settingsPath, _fileName);
            LoadDefaults();
            LoadSettings(_set.DefaultTemplate);
        }

        /// <summary>
        /// Loads the defaults settings values
        /// </summary>
        public void LoadDefaults()
        {
            for (int i = 0; i < _microphones.Count; i++)
            {
                // Each microphone reads its defaults from the current settings object.
                _microphones[i].LoadDefaults(_set);
            }
            foreach (DuckerASM asm in _asmList)
            {
                // The manager is given the current settings before LoadDefaults so that it reads
                // values from this object and not from an earlier one.
                asm.SetSettings(_set);
                asm.LoadDefaults(_set);
            }
        }

        /// <summary>
        /// Sets up playback devices
        /// </summary>
        private void SetPlayback()
        {
            try
            {
                // Startup enumeration adds active render devices without applying settings,
                // because SetSettings runs right after in Initialize. If the enumeration throws
                // partway, devices already added stay in the list.
                foreach (MMDevice device in _enum.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                {
                    DuckerASM asm = new DuckerASM(device);
                    asm.NewSession += _asm_NewSession;
                    asm.ProcessClosed += _asm_ProcessClosed;
                    _asmList.Add(asm);
                    Logger.Log.AddEntry("Playback device: " + device.FriendlyName);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.AddEntry("Playback device error: " + ex.Message);
            }
        }

        /// <summary>
        /// For a device that becomes active while running: unlike the startup path, defaults and
        /// the current template are applied at once because SetSettings will not run again. The
        /// sessions the new manager already holds are announced through NewSession so subscribers
        /// see them.
        /// </summary>
        private void SetPlayback(string deviceId)
        {
            try
            {
                MMDevice device = _enum.GetDevice(deviceId);
                if (device.DataFlow == DataFlow.Render)
                {
                    DuckerASM asm = new DuckerASM(device);
                    asm.LoadDefaults(_set);
                    asm.SetSettings(_set);
                    asm.LoadSettings();
                    asm.NewSession += _asm_NewSession;
                    asm.ProcessClosed += _asm_ProcessClosed;
                    _asmList.Add(asm);
                    Logger.Log.AddEntry("Playback device: " + device.FriendlyName);

                    if (asm != null)
                    {
                        try
                        {
                            foreach (DuckerASC asc in asm._ascList)
                            {
                                _asm_NewSession(asc);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log.AddEntry("Error adding new audio sessions: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.AddEntry("Playback device error: " + ex.Message);
            }
        }
        /// <summary>
        /// Sets up Microphone devices
        /// </summary>
        private void SetMics()
        {
            try
            {
                // Startup counterpart for capture devices; their settings come later from
                // LoadDefaults and LoadSettings.
                foreach (MMDevice device in _enum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
                {
                    Microphone mic = new Microphone(device);
                    _microphones.Add(mic);
                    Logger.Log.AddEntry("Recording device: " + device.FriendlyName);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.AddEntry("Recording device error: " + ex.Message);
            }
        }

        /// <summary>
        /// Hot-plugged capture device: defaults first, then the working-copy template entry whose
        /// TemplateID equals the device id, if there is one. Exceptions from NewMicrophone
        /// subscribers are caught and logged, so the microphone stays registered even if a handler
        /// fails.
        /// </summary>
        private void SetMics(string deviceId)
        {
            try
            {
                MMDevice device = _enum.GetDevice(deviceId);
                if (device.DataFlow == DataFlow.Capture)
                {
                    Microphone mic = new Microphone(device);
                    mic.LoadDefaults(_set);
                    TemplateDASC template = _set.RealCurrentTemplate.Where(a => a.TemplateID == deviceId).FirstOrDefault();
                    if (template != null)
                    {
                        mic.LoadSettings(template);
                    }
                    _microphones.Add(mic);
                    Logger.Log.AddEntry("Recording device: " + device.FriendlyName);
                    if (mic != null)
                    {
                        try
                        {
                            newMicrophone(mic);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log.AddEntry("Error adding new microphone: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.AddEntry("Recording device error: " + ex.Message);
            }
        }
        /// <summary>
        /// Saves the current settings file to the disk
        /// </summary>
        public void SaveSettings()
        {
            // Writes the whole settings object, including all saved templates, to the path from
            // SetFilePath.
            SaveLoad.SaveSettings(_settingsPath, _fileName, _set, true);
        }
        private void _asm_ProcessClosed(DuckerASC Session)
        {
            ProcessClosed?.Invoke(Session);
        }
        private void _asm_NewSession(DuckerASC newSession)
        {
            NewSession?.Invoke(newSession);
        }

        private void newMicrophone(Microphone mic)
        {
            NewMicrophone?.Invoke(mic);
        }

        /// <summary>
        /// Passes every process name change to every playback manager, but only while UpdateNames
        /// is enabled.
        /// </summary>
        private void _ncep_NameChanged(uint pid, string title)
        {
            if (_set.UpdateNames)
            {
                for (int i = 0; i < _asmList.Count; i++)
                {
                    _asmList[i].UpdateName(pid, title);
                }
            }
        }
        /// <summary>
        /// This is the main ducking logic: called repeatedly from the worker loop
        /// </summary>
        public void Tick()
        {
            lock (_asmList)
            {
                for (int i = 0; i < _asmList.Count; i++)
                {
                    _asmList[i].Logic();
                }

                for (int i = 0; i < _microphones.Count; i++)
                {
                    // check peak
                    if (_microphones[i].DefaultTrigger)
                    {
                        _microphones[i].PeakLogic(_set.TriggerPeakFunction);
                    }
                    else
                    {
                        _microphones[i].PeakLogic();
                    }
                    // Runs for every microphone on every pass, whatever the trigger configuration.
                    _microphones[i].CheckInterrupt();
                }
                List<DuckFunction> duckFunction = new List<DuckFunction>();
                if (_duckHotkeyPressed || _toggleDuck)
                {
                    duckFunction.Add(_set.TriggerDuckFunction);
                }
                for (int i = 0; i < _asmList.Count; i++)
                {
                    duckFunction.AddRange(_asmList[i].GetDuckFunctions());
                }
                for (int i = 0; i < _microphones.Count; i++)
                {
                    if (_microphones[i].ThresholdExeeded() && _microphones[i].Trigger && _microphones[i].TriggerOn)
                    {
                        if (_microphones[i].DefaultTrigger)
                        {
                            duckFunction.Add(_set.TriggerDuckFunction);
                        }
                        else
                        {
                            duckFunction.Add(_microphones[i].GetDuckFunction());
                        }
                    }
                }
                for (int i = 0; i < duckFunction.Count; i++)
                {
                    // The i-- keeps the element that shifts into slot i from being skipped: for
                    // [A, null, null, B], removing at 1 gives [A, null, B], and the loop checks
                    // index 1 again and removes the second null.
                    if (duckFunction[i] == null)
                    {
                        duckFunction.RemoveAt(i);
                        i--;
                    }
                }
                // Fade-in below still runs when ducking is off, so devices already ducked return
                // to their volumes instead of staying low.
                if (_ducking)
                {
                    for (int i = 0; i < _asmList.Count; i++)
                    {
                        _asmList[i].Duck(duckFunction, Settings.DuckAll);
                    }
                    for (int i = 0; i < _microphones.Count; i++)
                    {
                        _microphones[i].Duck(duckFunction, Settings.DuckAll);
                    }
                }
                for (int i = 0; i < _asmList.Count; i++)
                {
                    _asmList[i].FadeIn();
                }
                for (int i = 0; i < _microphones.Count; i++)
                {
                    _microphones[i].FadeIn();
                }
            }
        }

        /// <summary>
        /// Return all original volumes before closing the app
        /// </summary>
        public void ReturnVolumes()
        {
            // Restores each manager's and each microphone's original volume.
            Logger.Log.AddEntry("Returning volumes");
            foreach (DuckerASM asm in _asmList)
            {
                asm.ReturnVolumes();
            }
            foreach (Microphone mic in _microphones)
            {
                mic.ReturnOriginalVolume();
            }
            Logger.Log.AddEntry("Returning volumes - Complete");
        }

        /// <summary>
        /// Unregistes all event handlers
        /// </summary>
        public void UnRegister()
        {
            foreach (DuckerASM asm in _asmList)
            {
                asm.Unregister();
            }
            hotkeyHandler.Stop();
            _ncep.Unhook();
            _xInput?.Stop();
            _enum.UnregisterEndpointNotificationCallback(_notificationClient);
        }

        /// <summary>
        /// Gets a list of all active audio sessions
        /// </summary>
        public List<DuckerASC> AudioSessions
        {
            get
            {
                // Builds a fresh list on each call, combining the sessions of every playback
                // manager.
                List<DuckerASC> list = new List<DuckerASC>();
                foreach (DuckerASM asm in _asmList)
                {
                    list.AddRange(asm.AudioSessions);
                }
                return list;
            }
        }
        /// <summary>
        /// Gets a list of available Microphone devices
        /// </summary>
        public List<Microphone> Mics
        {
            get
            {
                // Returns the internal list itself, not a copy, so it changes as devices are added
                // or removed.
                return _microphones;
            }
        }

        /// <summary>
        /// Saves a template to _template dictionary
        /// </summary>
        /// <param name="name">The name of the template</param>
        /// <param name="templates">The template</param>
        public void ReplaceTemplate(string name, List<TemplateDASC> templates)
        {
            // Only stores the template in the settings; devices are not updated until LoadSettings
            // is called with that name.
            _set.ReplaceTemplate(name, templates);
        }

        /// <summary>
        /// Loads a selected template
        /// </summary>
        /// <param name="selected">The name of the template</param>
        public void LoadSettings(string selected)
        {
            // The name is recorded and devices are reset to defaults, then the working copy is
            // rebuilt from the saved template so edits do not alter the saved entry. Each
            // microphone then takes the entry matching its device id, and each manager reloads
            // from the settings. A KeyNotFoundException from one manager is logged and the
            // remaining managers still load. TemplateLoaded fires only when the lookup succeeded,
            // and an empty or null name only logs.
            try
            {
                if (!string.IsNullOrEmpty(selected))
                {
                    // a name that is not saved (any more) throws here, before anything has changed
                    List<TemplateDASC> source = _set.TemplateDictionary[selected];
                    _set.CurrentTemplateName = selected;
                    LoadDefaults();
                    _set.RealCurrentTemplate = DeepCopyTemplateList(source);
                    List<TemplateDASC> templates = _set.RealCurrentTemplate;
                    for (int i = 0; i < _microphones.Count; i++)
                    {
                        // Microphones without an entry keep the defaults just applied by
                        // LoadDefaults.
                        if (templates.Any(a => a.TemplateID == _microphones[i].Device.ID))
                        {
                            TemplateDASC template = templates.Where(a => a.TemplateID == _microphones[i].Device.ID).FirstOrDefault();
                            if (template != null)
                            {
                                if (_microphones[i] != null)
                                {
                                    _microphones[i].LoadSettings(template);
                                }
                            }
                        }
                    }
                    foreach (DuckerASM asm in _asmList)
                    {
                        try
                        {
                            asm.SetSettings(_set);
                            asm.LoadSettings();
                        }
                        catch (KeyNotFoundException ex)
                        {
                            Logger.Log.AddEntry(ex.Message);
                        }
                    }

                    Logger.Log.AddEntry("Settings loaded.");
                    if (TemplateLoaded != null)
                    {
                        TemplateLoaded(selected);
                    }
                }
                else
                {
                    Logger.Log.AddEntry("No setting selected.");
                }
            }
            catch (KeyNotFoundException ex)
            {
                Logger.Log.AddEntry(ex.Message);
            }
        }

        /// <summary>
        /// Stops or resumes ducking (mute/unmute ducker)
        /// </summary>
        public bool Ducking
        {
            // A plain flag: setting it raises no DuckingChanged, which only the hotkey paths
            // raise.
            get
            {
                return _ducking;
            }
            set
            {
                _ducking = value;
            }
        }

        /// <summary>
        /// Adds a template to the current settings being handled
        /// </summary>
        public void AddRealCurrentTemplate(TemplateDASC template)
        {
            // Adds to the working copy only; the saved dictionary entry changes only through
            // ReplaceTemplate.
            Logger.Log.AddEntry("Adding template.");
            if (template == null)
            {
                Logger.Log.AddEntry("Null template.");
            }
            _set.RealCurrentTemplate.Add(template);
        }

        /// <summary>
        /// Gets a specific current template
        /// </summary>
        /// <param name="identifier">The device SessionID for DASM, DeviceID for Microphones.</param>
        /// <returns>TemplateDASC for the given identifier. Null if it doesn't exist.</returns>
        public TemplateDASC GetRealCurrentTemplate(string identifier)
        {
            // Returns the first entry with a matching TemplateID, or null when none matches.
            return _set.RealCurrentTemplate.Where(a => a.TemplateID == identifier).FirstOrDefault();
        }

        /// <summary>
        /// Gets the current template loaded in settings object
        /// </summary>
        /// <returns>List<TemplateDASC>: Current Template</returns>
        public List<TemplateDASC> CurrentTemplate()
        {
            // Returns the saved list from the dictionary rather than the working copy, or an empty
            // list when no name is set or the name is no longer stored.
            if (_set.CurrentTemplateName != "" && _set.TemplateDictionary.ContainsKey(_set.CurrentTemplateName))
            {
                return _set.TemplateDictionary[_set.CurrentTemplateName];
            }
            return new List<TemplateDASC>();
        }

        public List<TemplateDASC> RealCurrentTemplate()
        {
            // Returns the working list itself, so callers' changes affect what devices read.
            List<TemplateDASC> templates = _set.RealCurrentTemplate;
            if (templates != null)
                return templates;
            return new List<TemplateDASC>();
        }

        /// <summary>
        /// Builds a new list with a new TemplateDASC constructed from each entry, so adding or
        /// removing entries in the result does not change the saved list.
        /// </summary>
        private List<TemplateDASC> DeepCopyTemplateList(List<TemplateDASC> source)
        {
            List<TemplateDASC> newTemplate = new List<TemplateDASC>();
            for (int i = 0; i < source.Count; i++)
            {
                newTemplate.Add(new TemplateDASC(source[i]));
            }
            return newTemplate;
        }
    }
}
