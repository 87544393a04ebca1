using Logger;
using NAudio.CoreAudioApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DuckerLibrary
{
    /// <summary>
    /// A recording device as trigger or target: the counterpart of DuckerASC, with the same threshold, filter,
    /// dynamic level, duck and fade-in rules. Its volume is the endpoint's master volume, its peak the endpoint's
    /// meter and its identifier the device ID.
    /// </summary>
    public class Microphone
    {
        public delegate void MinMaxChangedEventHandler(object sender);
        public delegate void DeviceRemovedEventHandler();

        public event MinMaxChangedEventHandler MinMaxChanged;
        public event DeviceRemovedEventHandler DeviceRemoved;

        MMDevice _device;
        PeakFilter _filter = new PeakFilter(true);
        PeakFilter _defaultFilter = new PeakFilter(false);
        PeakFunction _peakFunction = new PeakFunction();
        DuckFunction _dfTrigger = new DuckFunction(false);
        List<DuckFunction> _dfTarget = new List<DuckFunction>();
        DateTime _lastDuck = DateTime.MinValue;
        DateTime _foStarted = DateTime.MinValue;
        float _levelOrig, _filteredPeak, _maxVol = 1, _minVol, _levelCur, _levelAtDuck, _tempMaxPeak;
        bool _thresholdState, _duckStarted, _ducked;

        public Microphone(MMDevice device)
        {
            _device = device;
            ID = device.ID;
            Name = device.FriendlyName;
            OriginalVolume = Volume;
            _levelCur = OriginalVolume;
        }

        public string ID { get; }
        public string Name { get; }
        public MMDevice Device => _device;
        public bool Trigger { get; set; }
        public bool TriggerOn { get; set; } = true;
        public bool Target { get; set; }
        public bool TargetOn { get; set; } = true;
        public bool DefaultTrigger { get; set; }
        public bool DefaultTarget { get; set; }
        public bool DynamicOn { get; set; }
        public bool HighLowOn { get; set; }
        public float TriggerThreshold { get; set; } = 0.5f;
        public float DynamicThreshold { get; set; } = 0.5f;
        public float DuckThreshold { get; set; }
        public float ChangingThreshold => HighLowOn && !_thresholdState ? DynamicThreshold : TriggerThreshold;
        public float Peak => _filteredPeak;

        public float OriginalVolume
        {
            get { return _levelOrig; }
            private set
            {
                Log.AddEntry(string.Format("Microphone: {0} original volume changed from {1} to {2}", Name, _levelOrig, value));
                _levelOrig = value;
            }
        }

        public float Volume
        {
            get
            {
                try
                {
                    if (_device != null)
                        return _device.AudioEndpointVolume.MasterVolumeLevelScalar;
                }
                catch (Exception e)
                {
                    Log.AddEntry("Microphone Volume get: " + e.Message);
                }
                return 0;
            }
            set
            {
                try
                {
                    if (_device != null)
                        _device.AudioEndpointVolume.MasterVolumeLevelScalar = value;
                }
                catch (Exception e)
                {
                    Log.AddEntry("Microphone Volume set: " + e.Message);
                }
            }
        }

        float MasterPeakValue
        {
            get
            {
                try
                {
                    if (_device != null)
                        return _device.AudioMeterInformation.MasterPeakValue;
                }
                catch (Exception e)
                {
                    Log.AddEntry("Microphone MasterPeakValue: " + e.Message);
                }
                return 0;
            }
        }

        public float MinVolume
        {
            get { return _minVol; }
            set
            {
                _minVol = value;
                Volume = Limit(_levelCur);
                _levelCur = Volume;
            }
        }

        public float MaxVolume
        {
            get { return _maxVol; }
            set
            {
                _maxVol = value;
                Volume = Limit(_levelCur);
                _levelCur = Volume;
            }
        }

        /// <summary>
        /// Setting copies the coefficients and multiplier into this microphone's own filter.
        /// </summary>
        public PeakFilter Filter
        {
            get { return _filter; }
            set
            {
                _filter.InputCoefficients = value.InputCoefficients;
                _filter.Multiplier = value.Multiplier;
            }
        }

        public DuckFunction Function
        {
            get { return _dfTrigger; }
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

        public PeakFunction PeakFunction
        {
            get { return _peakFunction; }
            set
            {
                _peakFunction.ReleaseFormula = value.ReleaseFormula;
                _peakFunction.ReleasePower = value.ReleasePower;
                _peakFunction.ReleasePower2 = value.ReleasePower2;
                _peakFunction.LimitControl = value.LimitControl;
            }
        }

        public TemplateDASC GetTemplate()
        {
            return new TemplateDASC(this);
        }

        public string GetIdentifier()
        {
            return ID;
        }

        /// <summary>
        /// Resets to neither trigger nor target, with the trigger defaults from set (as DuckerASM does for sessions).
        /// </summary>
        public void LoadDefaults(Settings set)
        {
            Trigger = false;
            TriggerOn = true;
            Target = false;
            TargetOn = true;
            PeakFunction = set.TriggerPeakFunction;
            Function = set.TriggerDuckFunction;
            Filter = set.TriggerPeakFilter;
            _defaultFilter.SetRawInput(set.TriggerPeakFilter.InputCoefficients);
        }

        public void LoadSettings(TemplateDASC temp)
        {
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
            MinVolume = temp.MinVolume;
            MaxVolume = temp.MaxVolume;
            _filter = new PeakFilter(false);
            _filter.InputCoefficients = temp.InputCoefficients;
            _filter.OutputCoefficients = temp.OutputCoefficients;
            _filter.Multiplier = temp.Multiplier;
            _dfTrigger.DuckPercent = temp.DF_DuckLevel;
            _dfTrigger.Length = temp.DF_TotalLength;
            _dfTrigger.AttackLength = temp.DF_AttackLength;
            _dfTrigger.SustainLength = temp.DF_SustainLength;
            _dfTrigger.ReleaseLength = temp.DF_ReleaseLength;
            _dfTrigger.AttackPower = temp.DF_AttackPower;
            _dfTrigger.ReleasePower = temp.DF_ReleasePower;
            _dfTrigger.ReleasePower2 = 0;
            _dfTrigger.AttackFormula = (Functions.Function.Formula)temp.DF_AttackFormula;
            _dfTrigger.ReleaseFormula = (Functions.Function.Formula)temp.DF_ReleaseFormula;
            _dfTrigger.LimitControl = temp.DF_LimitControl;
            _peakFunction.ReleasePower = temp.Peak_ReleasePower;
            _peakFunction.ReleasePower2 = temp.Peak_ReleasePower2;
            _peakFunction.ReleaseFormula = (Functions.Function.Formula)temp.Peak_ReleaseFormula;
            _peakFunction.LimitControl = temp.Peak_LimitControl;
        }

        /// <summary>
        /// Checks if the filtered peak is over the current trigger threshold.
        /// </summary>
        public bool ThresholdExeeded()
        {
            bool r = _filteredPeak > ChangingThreshold;
            _thresholdState = r && Trigger && TriggerOn;
            return r;
        }

        /// <summary>
        /// Updates the filtered peak through this microphone's own peak function and filter.
        /// </summary>
        public void PeakLogic()
        {
            _filteredPeak = _filter.Filter(_device != null ? _peakFunction.ValueAt(MasterPeakValue) : 0);
            if (ThresholdExeeded())
            {
                _tempMaxPeak = Math.Max(_tempMaxPeak, _filteredPeak);
            }
            else
            {
                _tempMaxPeak = 0;
            }
        }

        /// <summary>
        /// Updates the filtered peak through the shared default peak function and filter.
        /// </summary>
        public void PeakLogic(PeakFunction defPeak)
        {
            _filteredPeak = _defaultFilter.Filter(_device != null && defPeak != null ? defPeak.ValueAt(MasterPeakValue) : 0);
        }

        /// <summary>
        /// The duck level falls from the function's level towards none as the loudest peak since the threshold was
        /// crossed nears the trigger threshold (dynamic), else the function itself.
        /// </summary>
        public DuckFunction GetDuckFunction()
        {
            if (DynamicOn)
            {
                DuckFunction f = new DuckFunction(_dfTrigger);
                f.DuckPercent = 1 - DynamicLevel() * (1 - f.DuckPercent);
                return f;
            }
            return _dfTrigger;
        }

        float DynamicLevel()
        {
            if (_tempMaxPeak <= TriggerThreshold)
                return 0;
            else if (_tempMaxPeak > DynamicThreshold)
                return 1;
            return (_tempMaxPeak - TriggerThreshold) / (DynamicThreshold - TriggerThreshold);
        }

        /// <summary>
        /// Ducks when duck-all is on and this is neither trigger nor target, or when it is an enabled target over
        /// its duck threshold.
        /// </summary>
        public void Duck(List<DuckFunction> functions, bool duckAll)
        {
            if (functions.Count > 0 && ((duckAll && !Trigger && !Target) || (Target && TargetOn && _filteredPeak > DuckThreshold)))
            {
                if (!_ducked || !(_levelCur < functions.Average(a => a.DuckPercent)))
                {
                    _dfTarget = new List<DuckFunction>(functions);
                }
                Volume = Limit(Math.Min(CalculateValueAt(0f) * OriginalVolume, _levelCur));
                _levelCur = Volume;
                _lastDuck = DateTime.Now;
                if (!_duckStarted)
                {
                    _foStarted = DateTime.Now;
                    _levelAtDuck = Volume;
                }
                _duckStarted = true;
                _ducked = true;
            }
        }

        /// <summary>
        /// Moves the volume along the duck functions from the last duck back to the original volume.
        /// </summary>
        public void FadeIn()
        {
            if (_dfTarget.Count == 0)
                return;
            int length = _dfTarget.Max(a => a.Length);
            double elapsed = (DateTime.Now - _foStarted).TotalMilliseconds;
            float top = Math.Min(OriginalVolume, _maxVol);
            if (elapsed < _dfTarget.Max(a => a.AttackLength) * length && _lastDuck > DateTime.MinValue)
            {
                float targetVol = _dfTarget.Average(a => a.DuckPercent);
                float targetVal = top * targetVol;
                float x = CalculateValueAt((float)elapsed / length);
                Volume = Limit(targetVal + (x - targetVol) / (CalculateValueAt(0f) - targetVol) * (_levelAtDuck - targetVal));
            }
            else if (elapsed < length && _lastDuck > DateTime.MinValue)
            {
                _duckStarted = false;
                Volume = Limit(CalculateValueAt((float)elapsed / length) * top);
            }
            else
            {
                Volume = Limit(top);
                _duckStarted = false;
                _ducked = false;
            }
            _levelCur = Volume;
        }

        /// <summary>
        /// A volume changed elsewhere becomes the original volume and stops the ducking.
        /// </summary>
        public void CheckInterrupt()
        {
            if (_levelCur != Volume && _device != null)
            {
                Log.AddEntry(string.Format("Microphone: {0} interrupted.", Name));
                OriginalVolume = Volume;
                _levelCur = OriginalVolume;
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
                _lastDuck = DateTime.MinValue;
                _foStarted = DateTime.MinValue;
                _duckStarted = false;
            }
        }

        float CalculateValueAt(float f)
        {
            float sum = 0;
            for (int i = 0; i < _dfTarget.Count; i++)
            {
                if (_dfTarget[i] != null)
                    sum += _dfTarget[i].ValueAt(f);
            }
            return sum / _dfTarget.Count;
        }

        float Limit(float val)
        {
            return Math.Max(Math.Min(val, _maxVol), _minVol);
        }

        public void ReturnOriginalVolume()
        {
            Volume = OriginalVolume;
        }

        /// <summary>
        /// The device is gone: tells the controls, returns the original volume and lets go of the device.
        /// </summary>
        public void Dispose()
        {
            Log.AddEntry(Name + " device not available.");
            DeviceRemoved?.Invoke();
            ReturnOriginalVolume();
            _device = null;
        }

        public override string ToString()
        {
            return "[Recording] " + Name;
        }
    }
}
