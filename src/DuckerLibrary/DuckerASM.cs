/*
 * Tracks the audio sessions of one render endpoint, either the default multimedia device or one
 * passed in, and wraps each in a DuckerASC kept in _ascList. New sessions arrive through the
 * endpoint's session-created callback and take their setup from the shared Settings before they
 * are added. Sessions whose process closes are removed, and the ProcessClosed event is raised
 * again. SetSettings must come before Logic, GetDuckFunctions, LoadSettings or the arrival of any
 * new session, because all of these read _settings. A caller then runs Logic, collects the active
 * curves with GetDuckFunctions and passes them to Duck. Most list walks lock _ascList, which is
 * also locked when sessions are added or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using NAudio.CoreAudioApi;

namespace DuckerLibrary
{
    public class DuckerASM
    {
        /// <summary>
        /// Set to the endpoint ID from DeviceName once the device is set up; it stays empty if that
        /// setup throws.
        /// </summary>
        public string ID {get; private set;} = ""; 

        //default
        private MMDevice _playback;

        public delegate void NewSessionEventHandler(DuckerASC newSession);
        public event NewSessionEventHandler NewSession;

        public delegate void ProcessClosedEventHandler(DuckerASC Session);
        public event ProcessClosedEventHandler ProcessClosed;

        private MMDeviceEnumerator _enum;
        private NotificationClient _notificationClient;

        private Settings _settings;

        /// <summary>
        /// Gate for Duck: while false, Duck leaves every session untouched.
        /// </summary>
        public bool Ducking{get; set;}
        
        /// <summary>
        /// Public and also returned by AudioSessions, so outside code sees the live list, not a
        /// snapshot.
        /// </summary>
        public List<DuckerASC> _ascList = new List<DuckerASC>();

        /// <summary>
        /// Binds to the default multimedia render endpoint through setPlayback and turns ducking
        /// on.
        /// </summary>
        public DuckerASM()
        {
            _enum = new MMDeviceEnumerator();
            _notificationClient = new NotificationClient();

            if (_enum == null || _notificationClient == null)
            {
                Logger.Log.AddEntry("ERROR: notificationClient");
            }

            setPlayback();
            ID = DeviceName;

            Ducking = true;
        }

        /// <summary>
        /// A device that is not a render device leaves _playback null, so the first log line throws
        /// and the outer catch logs it. ID then stays empty and Ducking stays false. A session that
        /// fails to wrap is logged and skipped, and the loop goes on with the next one.
        /// </summary>
        public DuckerASM(MMDevice device)
        {
            try
            {
                //filter out non render devices
                if (device.DataFlow == DataFlow.Render)
                {
                    _playback = device;
                    _playback.AudioSessionManager.OnSessionCreated += new AudioSessionManager.SessionCreatedDelegate(AudioSessionManager_OnSessionCreated);
                }

                Logger.Log.AddEntry("Playback device: " + _playback.DeviceFriendlyName);

                for (int i = 0; i < _playback.AudioSessionManager.Sessions.Count; i++)
                {
                    try
                    {
                        // The group label is the endpoint's friendly name with the
                        // DeviceFriendlyName in parentheses cut off. For example, "Speakers (X)"
                        // with DeviceFriendlyName "X" becomes "Speakers".
                        DuckerASC dASC = new DuckerASC(_playback.AudioSessionManager.Sessions[i], _playback.FriendlyName.Replace(" (" + _playback.DeviceFriendlyName + ")", ""));
                        if (dASC != null)
                        {
                            dASC.ProcessClosed += new DuckerASC.ProcessClosedEventHandler(DASC_ProcessClosed);
                            _ascList.Add(dASC);
                        }
                    }
                    catch (ProcessNotFoundException ex)
                    {
                        Logger.Log.AddEntry(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.AddEntry(ex.Message);
                    }
                }

                ID = DeviceName;
                Ducking = true;
            }
            catch (Exception e)
            {
                Logger.Log.AddEntry("Playback device error: " + e.Message);
            }
        }


        /// <summary>
        /// Gets the default multimedia render endpoint and subscribes to its new sessions before it
        /// wraps the existing ones. Sessions that fail are logged and skipped. If getting the
        /// endpoint throws, _playback stays null.
        /// </summary>
        private void setPlayback()
        {
            try
            {
                _playback = _enum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                _playback.AudioSessionManager.OnSessionCreated += new AudioSessionManager.SessionCreatedDelegate(AudioSessionManager_OnSessionCreated);

                Logger.Log.AddEntry("Playback device: " + _playback.DeviceFriendlyName);

                for (int i = 0; i < _playback.AudioSessionManager.Sessions.Count; i++)
                {
                    try
                    {
                        DuckerASC dASC = new DuckerASC(_playback.AudioSessionManager.Sessions[i], "");   //in default groups, no filter
                        if (dASC != null)
                        {
                            dASC.ProcessClosed += new DuckerASC.ProcessClosedEventHandler(DASC_ProcessClosed);
                            _ascList.Add(dASC);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log.AddEntry("Audio session error: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.AddEntry("Playback device error: " + e.Message);
            }
        }


        /// <summary>
        /// Removes the session under the lock, then raises ProcessClosed even if the session was
        /// not in the list. The event is raised after the lock is released, so handlers never run
        /// while it is held.
        /// </summary>
        private void DASC_ProcessClosed(DuckerASC dasc)
        {
            try
            {
                lock (_ascList)
                {
                    if (_ascList.Contains(dasc))
                    {
                        _ascList.Remove(dasc);
                    }
                }
            }
            catch (Exception)
            {

            }
            if (ProcessClosed != null)
            {
                ProcessClosed(dasc);
            }
        }



        /// <summary>
        /// Returns the endpoint's ID string, not its friendly name. It returns an empty string when
        /// there is no device or reading the ID throws.
        /// </summary>
        public string DeviceName
        {
            get
            {
                try
                {
                    if (_playback != null)
                    {
                        return _playback.ID;
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.AddEntry("DuckerASM DeviceName: " + e.Message);
                }
                return "";
            }
        }

        /// <summary>
        /// Renames only the first session whose process id equals pid; if none matches, nothing
        /// happens.
        /// </summary>
        public void UpdateName(uint pid, string title)
        {
            try
            {
                DuckerASC df = _ascList.Where(a => a.ProcessIDuint == pid).FirstOrDefault();
                if (df != null)
                {
                    df.SetName(title);
                }
            }
            catch (Exception e)
            {
                Logger.Log.AddEntry(e.Message);
            }
        }

        public void UpdateNames()
        {
            for (int i = 0; i < _ascList.Count; i++)
            {
                if (_ascList[i] != null)
                {
                    _ascList[i].SetName();
                }
            }
        }

        /// <summary>
        /// Each pass runs peak detection on every session. Sessions on the default trigger get the
        /// shared peak function from Settings; the others use their own. CheckInterrupt follows for
        /// each session, and the pass needs SetSettings to have run first.
        /// </summary>
        public void Logic()
        {
            lock (_ascList)
            {
                for (int i = 0; i < _ascList.Count; i++)
                {
                    if (_ascList[i] != null)
                    {
                        if (_ascList[i].DefaultTrigger)
                        {
                            _ascList[i].PeakLogic(_settings.TriggerPeakFunction);
                        }
                        else
                        {
                            _ascList[i].PeakLogic();
                        }
                        _ascList[i].CheckInterrupt();
                    }
                }
            }
        }

        /// <summary>
        /// Collects the duck curve of each session that is a trigger, has its trigger on and is
        /// over its threshold. All default-trigger sessions add the same shared TriggerDuckFunction
        /// object, so the list can hold that object more than once. The list is empty when nothing
        /// triggers.
        /// </summary>
        public List<DuckFunction> GetDuckFunctions()
        {
            List<DuckFunction> dfList = new List<DuckFunction>();

            lock (_ascList)
            {
                for (int i = 0; i < _ascList.Count; i++)
                {
                    if (_ascList[i] != null)
                    {
                        if (_ascList[i].TriggerThresholdExeeded() && _ascList[i].Trigger && _ascList[i].TriggerOn)
                        {
                            if (_ascList[i].DefaultTrigger)
                            {
                                dfList.Add(_settings.TriggerDuckFunction);
                            }
                            else
                            {
                                dfList.Add(_ascList[i].GetDuckFunction());
                            }
                        }
                    }
                }
            }

            return dfList;
        }

        /// <summary>
        /// Hands the whole list to every session, and each session decides how to apply it; duckAll
        /// is passed through unchanged.
        /// </summary>
        public void Duck(List<DuckFunction> dfList, bool duckAll)
        {
            if (Ducking)
            {
                lock (_ascList)
                {
                    for (int i = 0; i < _ascList.Count; i++)
                    {
                        if (_ascList[i] != null)
                        {
                            _ascList[i].Duck(dfList, duckAll);
                        }
                    }
                }
            }
        }

        public void FadeIn()
        {
            lock (_ascList)
            {
                for (int i = 0; i < _ascList.Count; i++)
                {
                    if (_ascList[i] != null)
                    {
                        _ascList[i].FadeIn();
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies the settings' peak filter into every session's DefaultFilter. SetSettings calls
        /// it, so sessions follow a change of settings.
        /// </summary>
        public void UpdateDefaultFilters()
        {
            for (int i = 0; i < _ascList.Count; i++)
            {
                _ascList[i].DefaultFilter = _settings.TriggerPeakFilter;
            }
        }


        public void SetSettings(Settings set)
        {
            _settings = set;
            UpdateDefaultFilters();
        }

        /// <summary>
        /// Resets each session's trigger and target flags to off but enabled. It then overwrites
        /// the identifiers, peak function, duck function and filter with values from set, not from
        /// _settings.
        /// </summary>
        public void LoadDefaults(Settings set)
        {
            for (int i = 0; i < _ascList.Count; i++)
            {
                if (_ascList[i] != null)
                {
                    _ascList[i].Trigger = false;
                    _ascList[i].TriggerOn = true;
                    _ascList[i].Target = false;
                    _ascList[i].TargetOn = true;

                    _ascList[i].SelectedIdentifiers = set.SelectedIdentifiers;
                    _ascList[i].PeakFunction = set.TriggerPeakFunction;
                    _ascList[i].Function = set.TriggerDuckFunction;
                    _ascList[i].Filter = set.TriggerPeakFilter;
                }
            }
        }

        /// <summary>
        /// For each session, the first template whose TemplateID equals the session's ID in that
        /// template's IDType form supplies the settings. Sessions with no match keep what they
        /// have.
        /// </summary>
        public void LoadSettings()
        {
            Logger.Log.AddEntry("Loading ASM settings: " + _playback.FriendlyName);
            for (int i = 0; i < _ascList.Count; i++)
            {
                if (_settings.RealCurrentTemplate.Any(a => a.TemplateID == _ascList[i].ASCID_variant(a.IDType)))
                {
                    TemplateDASC td = _settings.RealCurrentTemplate.Where(a => a.TemplateID == _ascList[i].ASCID_variant(a.IDType)).FirstOrDefault();
                    if (td != null && _ascList[i] != null)
                    {
                        _ascList[i].LoadSettings(td);
                    }
                }
            }
        }

        public void ReturnVolumes()
        {
            for (int i = 0; i < _ascList.Count; i++)
            {
                if (_ascList[i] != null)
                {
                    _ascList[i].ReturnOriginalVolume();
                }
            }
        }

        public List<DuckerASC> AudioSessions
        {
            get
            {
                return _ascList;
            }
        }

        /// <summary>
        /// An empty id counts every session; any other id counts only sessions whose ASCID equals
        /// it.
        /// </summary>
        public int Count(string id = "")
        {
            if (id == "")
            {
                return _ascList.Count;
            }
            else
            {
                return _ascList.Where(a => a.ASCID == id).Count();
            }
        }

        /// <summary>
        /// Order matters here. The new session first takes the defaults from Settings, then a
        /// matching template overrides them, and only then is it added to the list and announced,
        /// so NewSession listeners get a configured session. The identifiers are appended to the
        /// session's own list, not swapped in.
        /// </summary>
        private void AudioSessionManager_OnSessionCreated(object sender, NAudio.CoreAudioApi.Interfaces.IAudioSessionControl newSession)
        {
            AudioSessionControl asc = new AudioSessionControl(newSession);
            string group = _playback.FriendlyName.Replace(" (" + _playback.DeviceFriendlyName + ")", "");
            DuckerASC dASC = new DuckerASC(asc, group);
            Logger.Log.AddEntry("[" + group + "] New session: " + dASC.Name);

            dASC.ProcessClosed += new DuckerASC.ProcessClosedEventHandler(DASC_ProcessClosed);

            dASC.SelectedIdentifiers.AddRange(_settings.SelectedIdentifiers);
            dASC.DefaultFilter = _settings.TriggerPeakFilter;

            dASC.PeakFunction = _settings.TriggerPeakFunction;
            dASC.Function = _settings.TriggerDuckFunction;
            dASC.Filter = _settings.TriggerPeakFilter;

            Logger.Log.AddEntry("Searching for existing settings for: " + dASC.ASCID);
            TemplateDASC td = _settings.RealCurrentTemplate.Where(a => a.TemplateID == dASC.ASCID_variant(a.IDType)).FirstOrDefault();

            if (td != null)
            {
                dASC.LoadSettings(td);
                Logger.Log.AddEntry("Settings set.");
            }

            lock (_ascList)
            {
                _ascList.Add(dASC);
            }

            if (NewSession != null)
            {
                NewSession(dASC);
            }
        }

        /// <summary>
        /// Unregisters every session, then removes the notification client from the enumerator when
        /// both exist.
        /// </summary>
        public void Unregister()
        {
            for (int i = 0; i < _ascList.Count; i++)
            {
                if (_ascList[i] != null)
                {
                    _ascList[i].Unregister();
                }
            }

            if (_enum != null && _notificationClient != null)
            {
                _enum.UnregisterEndpointNotificationCallback(_notificationClient);
            }
        }

        /// <summary>
        /// Tells each session its device is gone before unregistering, then detaches the
        /// session-created handler and empties the list. It expects _playback to be set.
        /// </summary>
        public void Dispose()
        {
            foreach (DuckerASC dASC in _ascList)
            {
                dASC.ParentDeviceNotAvailable();
            }

            Unregister();
            _playback.AudioSessionManager.OnSessionCreated -= AudioSessionManager_OnSessionCreated;

            _ascList.Clear();
        }
    }
}
