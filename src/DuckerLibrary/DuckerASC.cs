/*
 * Wraps one Windows audio session from NAudio and drives its volume for ducking, keeping its state
 * in fields rather than passing it through return values. PeakLogic filters the session's meter
 * peak and updates the threshold state and the peak trackers. Duck lowers the volume along a set
 * of DuckFunctions, and FadeIn moves it back along the same functions using elapsed wall-clock
 * time, so each call sets the volume only once. CheckInterrupt spots volume changes made outside
 * this code and adopts them as the new original volume. When the process exits or the device goes
 * away, the original volume is restored and the session is disposed; after that, most members fall
 * back to values such as 0, -1, "" or "N/A".
 */
using Logger;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DuckerLibrary
{
    /// <summary>
    /// Between calls, _levelCur must equal the volume read back from the session; any difference is
    /// taken by CheckInterrupt as an outside change.
    /// </summary>
    public class DuckerASC
    {
        /// <summary>
        /// These are the names of public string properties that ID_variant looks up by reflection.
        /// LoadSettings uses index 0 as the only identifier when a template supplies none.
        /// </summary>
        public static string[] IdentifierTypes = new string[] { "SessionIdentifier", "DisplayName", "ProcessName" };

        /// <summary>
        /// Throws ProcessNotFoundException when no running process has the session's process id,
        /// including the -1 that ProcessID returns when the id can't be read. Exit notification is
        /// registered only for non-system-sounds sessions, and the current session volume becomes
        /// OriginalVolume.
        /// </summary>
        public DuckerASC(AudioSessionControl asc, string name = "")
        {
            _asc = asc;
            _parentName = name;

            try
            {
                p = Process.GetProcessById(ProcessID);
            }
            catch (ArgumentException ex)
            {
                Log.AddEntry(ex.Message);
                throw new ProcessNotFoundException(ProcessID + " not found.");
            }

            if (p != null)
            {
                // DisplayName gets the bare process name, while ProcessName gets the name plus the
                // main window title when that title is non-blank and differs, e.g. "player: Song".
                DisplayName = p.ProcessName;
                ProcessName = getProcessName((int)_asc.GetProcessID);

                if (_asc.IsSystemSoundsSession)
                {
                    Log.AddEntry(p.ProcessName + " is system process.");
                }
                else
                {
                    try
                    {
                        // Exited is only raised after EnableRaisingEvents is set; if this throws,
                        // the failure is logged and the instance goes on without exit handling.
                        p.EnableRaisingEvents = true;
                        p.Exited += P_Exited;
                        Log.AddEntry(p.ProcessName + " registered for process exited event.");
                    }catch(Win32Exception ex)
                    {
                        Log.AddEntry(this.Name + " could not register to exit event: " + ex.Message);
                    }
                }
            }
            else
            {
                Log.AddEntry("Process with id " + ProcessID + " doesn't exist.");
            }

            _aseh = new AudioSessionEventHandler(this);
            _aseh.DisplayNameChanged += _aseh_DisplayNameChanged;
            _aseh.StateChanged += _aseh_StateChanged;
            _asc.RegisterEventClient(_aseh);

            // This starting volume is what ReturnOriginalVolume restores and what caps the
            // restored level in FadeIn.
            this.OriginalVolume = _asc.SimpleAudioVolume.Volume;

            _levelCur = _asc.SimpleAudioVolume.Volume;
            _peakFunction = new PeakFunction();
            _dfTrigger = new DuckFunction(false);

            TriggerThreshold = 0.5f;
            DynamicThreshold = 0.5f;
            DuckThreshold = 0f;
            Trigger = false;
            Target = false;
            TargetOn = true;
            TriggerOn = true;
            DefaultTrigger = false;
            DefaultTarget = false;

            // Replaces the PeakFilter(false) from the field initializer; LoadSettings later swaps
            // in a new PeakFilter(false) again.
            _filter = new PeakFilter(true);
        }

        /// <summary>
        /// MinMaxChanged is raised by CheckInterrupt, ProcessClosed by P_Exited, ParentRemoved by
        /// ParentDeviceNotAvailable, and NameChanged by both SetName overloads.
        /// </summary>
        public event MinMaxChangedEventHandler MinMaxChanged;
        public event ProcessClosedEventHandler ProcessClosed;
        public event ParentNotAvailableEventHandler ParentRemoved;
        public event NameChangedEventHandler NameChanged;

        public delegate void MinMaxChangedEventHandler(object sender);

        public delegate void ProcessClosedEventHandler(DuckerASC dasc);

        public delegate void ParentNotAvailableEventHandler();

        public delegate void NameChangedEventHandler(string name);

        /// <summary>
        /// The setter copies only the raw input coefficients into the existing filter through
        /// SetRawInput. Both the object and its other settings stay the same, and
        /// PeakLogic(PeakFunction) reads this filter.
        /// </summary>
        public PeakFilter DefaultFilter
        {
            get
            {
                return _defaultFilter;
            }
            set
            {
                _defaultFilter.SetRawInput(value.InputCoefficients);
            }
        }
        public int Instance { get => _instance; set => _instance = value; }
        public bool Trigger { get => _trigger; set => _trigger = value; }
        public bool Target { get; set; }
        public bool TriggerOn { get; set; }
        public bool TargetOn { get; set; }
        /// <summary>
        /// With HighLowOn, this threshold gives hysteresis. While not triggered, the peak must
        /// exceed DynamicThreshold. Once TriggerThresholdExeeded has set _thresholdState, it only
        /// has to stay above TriggerThreshold. E.g. with trigger 0.3 and dynamic 0.6, triggering
        /// needs more than 0.6, and it releases below 0.3.
        /// </summary>
        public float ChangingThreshold
        {
            get
            {
                if (HighLowOn)
                {
                    if (_thresholdState)
                        return _triggerThreshold;
                    else
                        return DynamicThreshold;
                }
                else
                    return _triggerThreshold;
            }
        }
        public float TriggerThreshold { get => _triggerThreshold; set => _triggerThreshold = value; }
        public float DuckThreshold { get; set; }
        public bool HighLowOn { get; set; }
        public bool DynamicOn { get; set; }
        /// <summary>
        /// The constructor sets the same 0.5 again, so this default matters only if the property is
        /// read before then.
        /// </summary>
        public float DynamicThreshold { get; set; } = 0.5f;
        public float MinReduction { get; set; }
        public bool DefaultTrigger { get => _defaultTrigger; set => _defaultTrigger = value; }
        public bool DefaultTarget { get; set; }
        public string DisplayName { get => _displayName; set => _displayName = value; }
        public string WindowTitle
        {
            get
            {
                try
                {
                    // A fresh Process object is fetched and disposed on each read, so the title is
                    // current. If the process is gone, the failure is logged and "N/A" is
                    // returned.
                    Process p = Process.GetProcessById(ProcessID);
                    string s = p.MainWindowTitle;
                    p.Dispose();
                    return s;
                }
                catch (Exception ex)
                {
                    Log.AddEntry("WindowTitle: " + ex.Message);
                }
                return "N/A";
            }
        }

        /// <summary>
        /// Property names, in order, whose values are joined with ":" to form ID.
        /// </summary>
        public List<string> SelectedIdentifiers = new List<string>();
        /// <summary>
        /// DateTime.MinValue means no duck timeline is running. Both timed phases of FadeIn require
        /// _lastDuck to be later than it.
        /// </summary>
        DateTime _lastDuck = DateTime.MinValue;
        DateTime _foStarted = DateTime.MinValue;
        public string ProcessName { get; private set; } = "";
        string _parentName = "";

        /// <summary>
        /// The functions that drive the current duck and fade. While this list is empty, FadeIn
        /// does nothing.
        /// </summary>
        List<DuckFunction> _dfTarget = new List<DuckFunction>();
        PeakFilter _filter = new PeakFilter(false);
        PeakFilter _defaultFilter = new PeakFilter(false);

        /// <summary>
        /// _levelCur is the last volume written and then read back, _levelAtDuck is the volume when
        /// a duck sequence began, and _tempMaxPeak is the highest filtered peak in the current
        /// above-threshold run. _maxVol starts at 1 and _minVol at 0.
        /// </summary>
        float _levelOrig, _filteredPeak, _maxPeak, _maxVol = 1, _minVol,
            _levelCur, _levelAtDuck, _tempMaxPeak, _triggerThreshold;
        int _instance = 0;
        bool _trigger, _thresholdState;
        bool _defaultTrigger;

        AudioSessionControl _asc;
        AudioSessionEventHandler _aseh;

        Process p;
        PeakFunction _peakFunction;
        DuckFunction _dfTrigger;

        /// <summary>
        /// _duckStarted is true from the first Duck of a sequence until FadeIn reaches its release
        /// phase or an interrupt. _ducked stays true until FadeIn fully restores the volume.
        /// </summary>
        bool _duckStarted = false, _ducked;
        string _displayName = "";

        private void _aseh_StateChanged(AudioSessionState state)
        {
            Log.AddEntry(DisplayName + " state changed: " + state);
        }

        private void _aseh_DisplayNameChanged(string name)
        {
            Log.AddEntry("Display name changed: " + name);
        }

        /// <summary>
        /// ProcessClosed is raised before cleanup. The volume is restored while _asc is still set,
        /// because the Volume setter does nothing once _asc is null. After disposal, Name, Volume
        /// and most identifiers return fallback values.
        /// </summary>
        private void P_Exited(object sender, EventArgs e)
        {
            Log.AddEntry(Name + " process exited.");
            p.Exited -= P_Exited;
            ProcessClosed?.Invoke(this);
            try
            {
                ReturnOriginalVolume();
            }
            catch(Exception ex)
            {
                Log.AddEntry(this.Name + "couldn't return original volume: " + ex.Message);
            }
            _asc.Dispose();
            _asc = null;
            p.Dispose();
        }

        public void Unregister()
        {
           
           
        }

        public TemplateDASC GetTemplate()
        {
           return new TemplateDASC(this);
        }

        /// <summary>
        /// The setter copies field by field into the existing _dfTrigger, so references handed out
        /// earlier see the new values. ReleasePower2 is always reset to 0, not copied.
        /// </summary>
        public DuckFunction Function
        {
            get
            {
                return _dfTrigger;
            }
            set
            {
                _dfTrigger.AttackFormula = value.AttackFormula;
                _dfTrigger.AttackLength = value.AttackLength;
                _dfTrigger.AttackPower = value.AttackPower;
                _dfTrigger.DuckPercent = value.DuckPercent;
                _dfTrigger.Length = value.Length;
                _dfTrigger.ReleaseFormula = value.ReleaseFormula;
                _dfTrigger.ReleaseLength = value.ReleaseLength;
                _dfTrigger.ReleasePower = value.ReleasePower;
                _dfTrigger.ReleasePower2 = 0;
                _dfTrigger.SustainLength = value.SustainLength;
                _dfTrigger.LimitControl = value.LimitControl;
            }
        }

        /// <summary>
        /// Copies four settings into the existing PeakFunction instead of replacing the reference.
        /// </summary>
        public PeakFunction PeakFunction
        {
            get
            {
                return _peakFunction;
            }
            set
            {
                _peakFunction.ReleaseFormula = value.ReleaseFormula;
                _peakFunction.ReleasePower = value.ReleasePower;
                _peakFunction.ReleasePower2 = value.ReleasePower2;
                _peakFunction.LimitControl = value.LimitControl;
            }
        }

        /// <summary>
        /// Returns an empty string once the session has been disposed by P_Exited or
        /// ParentDeviceNotAvailable.
        /// </summary>
        public string Name
        {
            get
            {
                if (_asc != null)
                    return DisplayName;
                return "";
            }
        }

        public string GetProcessName
        {
            get
            {
                string s = "";
                try
                {
                    // Falls back to the ProcessName cached at construction if reading from the
                    // process object throws.
                    s = p.ProcessName;
                }
                catch(Exception)
                {
                    s = ProcessName;
                }
                return s;
            }
        }

        public string ParentName
        {
            get
            {
                return _parentName;
            }
        }

        public void SetName()
        {
            if (_asc != null)
            {
                // Rebuilds the name from the live process and window title. A blank result leaves
                // DisplayName unchanged and raises no event.
                string s = getProcessName((int)_asc.GetProcessID);
                if (!String.IsNullOrWhiteSpace(s))
                {
                    DisplayName = s;
                    NameChanged?.Invoke(Name);
                }
            }
        }

        public void SetName(string title)
        {
            if (_asc != null && p != null)
            {
                // E.g. process "player" and title "Song" give "player: Song". A blank title, or
                // one equal to the process name, leaves just "player".
                string s = p.ProcessName;
                if (!String.IsNullOrWhiteSpace(title))
                    if (title != p.ProcessName)
                        s += ": " + title;
                if (!String.IsNullOrWhiteSpace(s))
                {
                    DisplayName = s;
                    NameChanged?.Invoke(Name);
                }
            }
        }

        /// <summary>
        /// Checks if the current peak level in the filter is high enough to trigger the DuckerASC
        /// </summary>
        /// <returns>Current peak level is higher than the current trigger threshold</returns>
        public bool TriggerThresholdExeeded()
        {
            
                // Returns the raw comparison even when Trigger or TriggerOn is off.
                // _thresholdState, which ChangingThreshold reads on the next call, is set only
                // when the session is an enabled trigger above the threshold.
                bool r = _filteredPeak > ChangingThreshold;
                if(r && Trigger && TriggerOn)
                {
                    _thresholdState = true;
                    return r;
                }
                else
                {
                    _thresholdState = false;
                    return r; 
                }
        }

        /// <summary>
        /// Checks if the current peak level in the filter is high enough to activate target ducking
        /// </summary>
        /// <returns>Current peak level is higher than the fixed duck threshold</returns>
        public bool DuckThresholdExeeded() => _filteredPeak > DuckThreshold;

        public float Volume
        {
            get
            {
                // Reads return 0 and writes are skipped after disposal; session errors are logged
                // and swallowed.
                try
                {
                    if (_asc != null)
                        return _asc.SimpleAudioVolume.Volume;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC Volume get: " + e.Message);
                }
                return 0;
            }
            set
            {
                try
                {
                    if (_asc != null)
                        _asc.SimpleAudioVolume.Volume = value;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC Volume set: " + e.Message);
                }
            }
        }

        public float MasterPeakValue
        {
            get
            {
                try
                {
                    // There is no null check here; the catch turns a disposed session into a
                    // logged error and a result of 0.
                    return _asc.AudioMeterInformation.MasterPeakValue;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC MasterPeakValue: " + e.Message);
                }
                return 0;
            }
        }

        public float OriginalVolume
        {
            get
            {
                return _levelOrig;
            }
            private set
            {
                // Every change is logged, including the one in the constructor and those from
                // CheckInterrupt and LoadSettings.
                Log.AddEntry(string.Format("DuckerASC: {0} original volume changed from {1} to {2}", DisplayName, OriginalVolume, value));
                _levelOrig = value;
            }
        }

        /// <summary>
        /// Gets or sets the peak filter.
        /// </summary>
        public PeakFilter Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                setFilter(value);
            }
        }

        public void ParentDeviceNotAvailable()
        {
            // The cleanup is the same as in P_Exited, but ParentRemoved is raised instead and the
            // handler is detached from the process.
            ParentRemoved?.Invoke();
            Log.AddEntry(Name + " parent device not available.");
            p.Exited -= P_Exited;
            try
            {
                ReturnOriginalVolume();
            }
            catch (Exception ex)
            {
                Log.AddEntry(this.Name + "couldn't return original volume: " + ex.Message);
            }

            _asc.Dispose();
            _asc = null;
            p.Dispose();
        }

        /// <summary>
        /// Copies the input coefficients and the multiplier into the existing filter; its output
        /// coefficients are left as they were. A null argument is ignored.
        /// </summary>
        private void setFilter(PeakFilter f)
        {
            if (f != null)
            {
                _filter.InputCoefficients.Clear();
                for (int i = 0; i < f.InputCoefficients.Count; i++)
                {
                    _filter.InputCoefficients.Add(f.InputCoefficients[i]);
                }
                _filter.Multiplier = f.Multiplier;
            }
        }

        /// <summary>
        /// States if the session is currently active.
        /// </summary>
        public bool isActive
        {
            get
            {
                try
                {
                    // This and isInActive can both be false, e.g. for an expired session, after
                    // disposal or on a session error.
                    if (_asc != null)
                        return _asc.State == AudioSessionState.AudioSessionStateActive;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC isActive: " + e.Message);
                }
                return false;
            }
        }
        /// <summary>
        /// States if the session is currently inactive.
        /// </summary>
        public bool isInActive
        {
            get
            {
                try
                {
                    if (_asc != null)
                        return _asc.State == AudioSessionState.AudioSessionStateInactive;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC isInActive: " + e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the original volume of this DuckerASC.
        /// </summary>
        public void ReturnOriginalVolume()
        {
            try
            {
                // The original volume is written as is, not passed through Limit, so it can lie
                // outside MinVolume and MaxVolume.
                this.Volume = OriginalVolume;
            }
            catch (Exception ex)
            {
                Log.AddEntry(this.Name + " volume return error: " + ex.Message);
            }
        }

        /// <summary>
        /// Changes volume according to supplied DuckFunctions.
        /// </summary>
        /// <param name="functions">DuckFunction(s) to interpolate.</param>
        /// <param name="duckAll">Duck all are enabled.</param>
        public void Duck(List<DuckFunction> functions, bool duckAll)
        {
            // Ducks when duckAll is set and this session is neither trigger nor target, or when it
            // is an enabled target whose filtered peak exceeds DuckThreshold. An empty functions
            // list changes nothing.
            if ((duckAll && !Trigger && !Target) ||
                (Target && TargetOn && DuckThresholdExeeded()))
                {
                    if (functions.Count > 0)
                    {
                        // The existing functions are kept only if a duck is already in progress
                        // and the current level is below the new functions' average DuckPercent.
                        // Otherwise the list is copied, so later changes to the caller's list
                        // don't affect it.
                        if (!_ducked || !(_levelCur < functions.Average(a => a.DuckPercent)))
                        {
                            _dfTarget = new List<DuckFunction>(functions);
                        }

                        float ratio = CalculateValueAt(0f);
                        // Min with _levelCur stops Duck from ever raising the volume. E.g. with
                        // original 0.8, a start ratio of 0.5 and a current 0.8, min(0.4, 0.8)
                        // gives 0.4, which is then clamped to the limits. Storing the value read
                        // back keeps CheckInterrupt from reacting to this write.
                        Volume = Limit(Math.Min(ratio * OriginalVolume, _levelCur));

                        _levelCur = Volume;
                        _lastDuck = DateTime.Now;
                        // The start time and start level are taken only on the first Duck of a
                        // sequence. Later calls extend _lastDuck without restarting the timeline
                        // unless FadeIn has cleared _duckStarted.
                        if (!_duckStarted)
                        {
                            _foStarted = DateTime.Now;
                            _levelAtDuck = Volume;
                        }
                        _duckStarted = true;
                        _ducked = true;
                    }
                }
        }

        /// <summary>
        /// Controls volume logic to fade back in.
        /// </summary>
        public void FadeIn()
        {
            // Uses the elapsed time since _foStarted divided by the longest Length as the function
            // x coordinate, so it has to be called repeatedly to move the volume.
            if (_dfTarget.Count > 0)
            {
                // The attack window lasts the longest AttackLength times the longest Length, in
                // milliseconds. E.g. 0.2 × 1000 gives 200 ms, truncated to an int.
                if (DateTime.Now < _foStarted + new TimeSpan(0, 0, 0, 0, (int)(_dfTarget.Max(a => a.AttackLength) * _dfTarget.Max(a => a.Length))) && _lastDuck > DateTime.MinValue)
                {
                    float targetVol = _dfTarget.Average(a => a.DuckPercent);
                    float targetVal = Math.Min(OriginalVolume, _maxVol) * targetVol; // target
                    float diff = _levelAtDuck - targetVal;
                    float x = CalculateValueAt((float)(DateTime.Now - _foStarted).TotalMilliseconds / _dfTarget.Max(a => a.Length));
                    // Rescales the averaged curve so that the start value maps to _levelAtDuck and
                    // targetVol maps to targetVal. E.g. with level at duck 0.8, original 0.8 and
                    // DuckPercent 0.25, targetVal is 0.2 and diff is 0.6. With a start value of 1
                    // and x = 0.625, cur = 0.2 + (0.375 / 0.75) × 0.6 = 0.5.
                    float cur = targetVal + (x - targetVol) / (CalculateValueAt(0f) - targetVol) * diff;

                    Volume = Limit(cur);
                    _levelCur = Volume;
                }
                else if (DateTime.Now < _foStarted + new TimeSpan(0, 0, 0, 0, _dfTarget.Max(a => a.Length)) && _lastDuck > DateTime.MinValue)
                {
                    // Clearing _duckStarted lets a new Duck during release restart the timeline
                    // from the current level. The volume here follows the curve scaled by the
                    // original volume capped at _maxVol.
                    _duckStarted = false;
                    Volume = Limit(
                        CalculateValueAt((float)(DateTime.Now - _foStarted).TotalMilliseconds / _dfTarget.Max(a => a.Length)) * Math.Min(OriginalVolume, _maxVol));
                    _levelCur = Volume;
                }
                else
                {
                    // Reached after the full Length, or at once when _lastDuck is MinValue after
                    // an interrupt. It restores min(original, max) and ends the duck.
                    Volume = Limit( Math.Min(OriginalVolume, _maxVol));
                    _levelCur = Volume;
                    _duckStarted = false;
                    _ducked = false;
                }
            }
        }

        /// <summary>
        /// Checks if an interuption where the volume is changed has occured and stops the ducking if so.
        /// </summary>
        public void CheckInterrupt()
        {
            // Compares exactly with the session volume; every write here stores the read-back
            // value in _levelCur, so only outside changes differ. The new volume becomes
            // OriginalVolume.
            if (_levelCur != Volume && _asc != null)
            {
                Log.AddEntry(string.Format("DuckerASC: {0} interrupted.", DisplayName));
                OriginalVolume = Volume;
                _levelCur = OriginalVolume;

                // Widens the limits to include the new volume rather than clamping it, and raises
                // MinMaxChanged for each bound that moved.
                if (_levelCur > _maxVol)
                {
                    _maxVol = _levelCur;
                    MinMaxChanged?.Invoke(this);
                }
                if (_levelCur < _minVol)
                {
                    _minVol = _levelCur;
                    MinMaxChanged?.Invoke(this);
                }

                // With the timeline reset, the next FadeIn goes straight to its final branch and
                // holds the new volume. _ducked is not cleared here.
                _lastDuck = DateTime.MinValue;
                _foStarted = DateTime.MinValue;
                _duckStarted = false;
            }
        }

        /// <summary>
        /// Updates filter and max peak level by normal function
        /// </summary>
        public void PeakLogic()
        {
            if (_asc != null)
            {
                // After disposal the filter is fed 0 so that its output keeps updating toward
                // silence instead of freezing.
                _filteredPeak = _filter.Filter(_peakFunction.ValueAt(MasterPeakValue));
            }
            else
            {
                _filteredPeak = _filter.Filter(0);
            }


            // TriggerThresholdExeeded must run every tick, because it also updates
            // _thresholdState. _tempMaxPeak keeps the highest peak of the current run above the
            // threshold for DynamicLevel and resets to 0 when the run ends.
            if (TriggerThresholdExeeded())
            {
                if (_filteredPeak > _tempMaxPeak)
                {
                    _tempMaxPeak = _filteredPeak;
                }
            }
            else
                _tempMaxPeak = 0;
            // New highs are taken at once, and otherwise the value decays toward the current peak.
            // E.g. with a max of 1.0 and a peak of 0, the next value is 0.98.
            if (_filteredPeak > _maxPeak)
            {
                _maxPeak = _filteredPeak;
            }
            else
                _maxPeak = (float)(0.98 * _maxPeak + 0.02 * _filteredPeak);
        }

        /// <summary>
        /// Updates filter and max peak level by special function
        /// </summary>
        public void PeakLogic(PeakFunction defPeak)
        {
            // Uses DefaultFilter and the given function instead of this session's own. Neither
            // _tempMaxPeak nor the threshold state is updated on this path.
            if (_asc != null && defPeak != null && DefaultFilter != null)
            {
                _filteredPeak = DefaultFilter.Filter(defPeak.ValueAt(MasterPeakValue));
            }
            else
            {
                _filteredPeak = DefaultFilter.Filter(0);
            }
            if (_filteredPeak > _maxPeak)
            {
                _maxPeak = _filteredPeak;
            }
            else
                _maxPeak = (float)(0.98 * _maxPeak + 0.02 * _filteredPeak);
        }

        /// <summary>
        /// Calculates the result of the functions of this DuckerASC for a given time.
        /// </summary>
        /// <param name="f">X coordinate.</param>
        /// <returns></returns>
        public float CalculateValueAt(float f)
        {
            // Averages ValueAt(f) over _dfTarget, skipping null entries in the sum; f is a time
            // normalized by the longest Length.
            if (_dfTarget != null)
            {
                float sum = 0;
                for (int i = 0; i < _dfTarget.Count; i++)
                {
                    if (_dfTarget[i] != null)
                        sum += _dfTarget[i].ValueAt(f);
                }
                return sum / _dfTarget.Count;
            }
            return 1;
        }

        /// <summary>
        /// Limits a value to the minVol and maxVol contraints.
        /// </summary>
        /// <param name="val">Value to limit.</param>
        /// <returns></returns>
        private float Limit(float val)
        {
            // Clamps to [_minVol, _maxVol]; if the minimum exceeds the maximum, the outer Max
            // makes the minimum win.
            return Math.Max(Math.Min(val, _maxVol), _minVol);
        }

        /// <summary>
        /// Calculates a duck level based on difference between duck and high thresholds.
        /// Uses _tempMaxPeak.
        /// </summary>
        /// <returns></returns>
        float DynamicLevel()
        {
            // Gives 0 at or below TriggerThreshold, 1 above DynamicThreshold, and linear in
            // between. E.g. with trigger 0.3, dynamic 0.7 and a peak of 0.5, it returns 0.5. Equal
            // thresholds never reach the division.
            if (_tempMaxPeak <= TriggerThreshold)
                return 0;
            else if (_tempMaxPeak > DynamicThreshold)
                return 1;
            return (_tempMaxPeak - TriggerThreshold) / (DynamicThreshold - TriggerThreshold);
        }

        public DuckFunction GetDuckFunction()
        {
            if(DynamicOn)
            {
                DuckFunction f = new DuckFunction(_dfTrigger);
                // Interpolates between 1 - MinReduction at level 0 and DuckPercent at level 1.
                // E.g. DuckPercent 0.2, MinReduction 0.1 and level 0.5 give 1 - 0.1 - 0.5 × 0.7 =
                // 0.55.
                float duckLevel = 1 - MinReduction - DynamicLevel() * (1 - f.DuckPercent - MinReduction);
                f.DuckPercent = duckLevel;

                return f;
            }
            // Without DynamicOn, the shared _dfTrigger itself is returned, so changes to it alter
            // this session's settings.
            return _dfTrigger;
        }

        /// <summary>
        /// Filtered peak level.
        /// </summary>
        public float Peak
        {
            get { return _filteredPeak; }
        }

        /// <summary>
        /// Raw peak level.
        /// </summary>
        public float RawPeak
        {
            get { return MasterPeakValue; }
        }
            

        /// <summary>
        /// Max peak level.
        /// </summary>
        public float MaxPeak
        {
            get { return _maxPeak; }
        }

        /// <summary>
        /// Min volume that this DuckerASC will be limited to have.
        /// </summary>
        public float MinVolume
        {
            get
            {
                return _minVol;
            }
            set
            {
                _minVol = value;
                // The new bound applies at once: the current level is clamped and written to the
                // session, then read back.
                Volume = Limit(_levelCur);
                _levelCur = Volume;
            }
        }
        /// <summary>
        /// Max volume that this DuckerASC will be limited to have.
        /// </summary>
        public float MaxVolume
        {
            get
            {
                return _maxVol;
            }
            set
            {
                _maxVol = value;
                Volume = Limit(_levelCur);
                _levelCur = Volume;
            }
        }

        public AudioSessionControl ASC
        {
            get { return _asc; }
        }

        public int ProcessID
        {
            get
            {
                try
                {
                    // Returns -1 when the session is disposed or the id can't be read;
                    // ProcessIDuint uses 0 for the same cases.
                    if (_asc != null)
                        return (int)_asc.GetProcessID;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC ProcessID: " + e.Message);
                }
                return -1;
            }
        }

        public uint ProcessIDuint
        {
            get
            {
                try
                {
                    if (_asc != null)
                        return _asc.GetProcessID;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC ProcessIDuint: " + e.Message);
                }
                return 0;
            }
        }

        private const string separator = ":";

        /// <summary>
        /// Each name is resolved as a public property of DuckerASC. Unknown names give "N/A", and a
        /// property whose value isn't a string throws on the cast, which ASCID catches.
        /// </summary>
        public string ID_variant(List<string> ids)
        {
            System.Type t = typeof(DuckerASC);
            string[] s = new string[ids.Count];
            for (int i = 0; i < ids.Count; i++)
            {
                PropertyInfo pi = t.GetProperty(ids[i]);
                if (pi != null)
                    s[i] = (string)(pi.GetValue(this));
                else
                    s[i] = "N/A";
            }
            return String.Join(separator, s);
        }

        public string ID
        {
            get { return ID_variant(SelectedIdentifiers); }
        }

        public string ASCID_variant(List<string> ids)
        {
            return ID_variant(ids);
        }

        public string ASCID
        {
            get
            {
                string s = "";
                try
                {
                    // Returns "" if building the identifier throws, e.g. from a non-string
                    // property name in SelectedIdentifiers.
                    s = ID;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC ASCID: " + e.Message);
                }
                return s;
            }
        }

        public string SessionIdentifier
        {
            get
            {
                try
                {
                    // Returns "" after disposal, since the null dereference is caught and logged.
                    return _asc.GetSessionIdentifier;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC SessionIdentifier: " + e.Message);
                }
                return "";
            }
        }

        public string InstanceIdentifier
        {
            get
            {
                try
                {
                    return _asc.GetSessionInstanceIdentifier;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC InstanceIdentifier: " + e.Message);
                }
                return "";
            }
        }

        public string InstanceID
        {
            get
            {
                string s = InstanceIdentifier;
                string instance = "";
                int pid = -1;
                if(s != "")
                {
                    // Returns the text from the "{" after the first "%b" to the end of the
                    // instance identifier, or "" if that marker is missing.
                    int i = s.IndexOf("%b{");

                    if (i != -1)
                    {
                        i += 2;
                        if(s.Length >= i)
                            instance = s.Substring(i);
                        if(s.Length >= i + 38)
                            s.Substring(i + 38);
                        if (s.Length >= i + 42)
                            int.TryParse(s.Substring(i + 42), out pid);
                    }
                }

                return instance;
            }
        }

        private string PreciseIdentifier
        {
            get
            {
                try
                {
                    // Concatenates the session and instance identifiers; it falls back to "" on
                    // failure or after disposal.
                    return _asc.GetSessionIdentifier + _asc.GetSessionInstanceIdentifier;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC InstanceIdentifier: " + e.Message);
                }
                return "";
            }

        }

        public string IconPath
        {
            get
            {
                try
                {
                    if (_asc != null)
                        return _asc.IconPath;
                }
                catch (Exception e)
                {
                    Log.AddEntry("DuckerASC InstanceIdentifier: " + e.Message);
                }
                return "";
            }
        }

        public void LoadSettings(TemplateDASC temp)
        {

            // Applies a saved template. The OriginalVolume assignment logs the change but does not
            // move the session volume.
            Trigger = temp.Trigger;
            Target = temp.Target;
            TriggerOn = temp.TriggerOn;
            TargetOn = temp.TargetOn;
            DynamicOn = temp.DynamicOn;
            HighLowOn = temp.HighLowOn;
            DefaultTarget = temp.DefaultTarget;
            DefaultTrigger = temp.DefaultTrigger;
            OriginalVolume = temp.OriginalVolume;
            DynamicThreshold = temp.DynamicThreshold;
            DuckThreshold = temp.DuckThreshold;
            TriggerThreshold = temp.TriggerThreshold;
            SelectedIdentifiers = temp.IDType;
            if (SelectedIdentifiers == null)
                SelectedIdentifiers = new List<string>() { IdentifierTypes[0] };

            // Each bound setter clamps and writes the session volume at once, so the minimum is
            // applied against the old maximum before the new maximum is set.
            MinVolume = temp.MinVolume;
            MaxVolume = temp.MaxVolume;
            // A new filter object replaces the old one, so references obtained earlier through
            // Filter no longer follow this session.
            _filter = new PeakFilter(false);
            _filter.InputCoefficients = temp.InputCoefficients;
            _filter.OutputCoefficients = temp.OutputCoefficients;
            _filter.Multiplier = temp.Multiplier;
            if (_dfTrigger == null)
                _dfTrigger = new DuckFunction(false);
            _dfTrigger.DuckPercent = temp.DF_DuckLevel;
            _dfTrigger.Length = temp.DF_TotalLength;
            _dfTrigger.AttackLength = temp.DF_AttackLength;
            _dfTrigger.SustainLength = temp.DF_SustainLength;
            _dfTrigger.ReleaseLength = temp.DF_ReleaseLength;
            _dfTrigger.AttackPower = temp.DF_AttackPower;
            _dfTrigger.ReleasePower = temp.DF_ReleasePower;
            // As in the Function setter, ReleasePower2 is always zeroed rather than loaded.
            _dfTrigger.ReleasePower2 = 0;
            _dfTrigger.AttackFormula = (Functions.Function.Formula)temp.DF_AttackFormula;
            _dfTrigger.ReleaseFormula = (Functions.Function.Formula)temp.DF_ReleaseFormula;
            _dfTrigger.LimitControl = temp.DF_LimitControl;
            if (_peakFunction == null)
                _peakFunction = new PeakFunction();
            _peakFunction.ReleasePower = temp.Peak_ReleasePower;
            _peakFunction.ReleasePower2 = temp.Peak_ReleasePower2;
            _peakFunction.ReleaseFormula = (Functions.Function.Formula)temp.Peak_ReleaseFormula;
            _peakFunction.LimitControl = temp.Peak_LimitControl;
        }

        private string getProcessName(int id)
        {
            try
            {
                string s = "";
                // The local p hides the field. It is disposed by using, and any failure is logged
                // and gives "".
                using (Process p = Process.GetProcessById(id))
                {
                    if(p != null)
                    {
                        s = p.ProcessName;
                        if (!String.IsNullOrWhiteSpace(p.MainWindowTitle))
                            if (p.MainWindowTitle != p.ProcessName)
                                s += ": " + p.MainWindowTitle;
                    }
                }
                return s;
            }
            catch (Exception ex)
            {
                Log.AddEntry(ex.Message);
            }
            return "";
        }

        public override string ToString()
        {
            // Builds e.g. "[Speakers] player (Active)". After disposal, reading the state throws,
            // so the text gets " (Unavailable)" with an empty name.
            string s = String.Format("[{0}]", ParentName);
            s += " " + Name;
            try
            {
                switch (_asc.State)
                {
                    case AudioSessionState.AudioSessionStateInactive:
                        s += " (Inactive)";
                        break;
                    case AudioSessionState.AudioSessionStateActive:
                        s += " (Active)";
                        break;
                    case AudioSessionState.AudioSessionStateExpired:
                        s += " (Expired)";
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.AddEntry("DuckerASC ToString: " + ex.Message);
                s += " (Unavailable)";
            }
            return s;
        }
    }
}
