/*
 * Binds one trigger row in the list to a live audio source, either a DuckerASC or a Microphone, or
 * to a saved TemplateDASC. The constructors and SetSource choose the source. They copy its on/off
 * state, name and thresholds into the child controls and subscribe to its removal events. After
 * that, user edits from the on/off button and the track bars are written back to the live source,
 * and also to the template when one is held. setPeak, driven by TriggerList, pulls the peak and
 * threshold values back into the display. When the source goes away, the row falls back to showing
 * the template.
 */
using DuckerLibrary;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace UserControls
{
    public partial class Trigger : UserControl
    {
        /// <summary>
        /// At most one of _asc and _mic is set by SetASC or SetMicrophone. Removal events null it
        /// again, which makes the row count as a template.
        /// </summary>
        DuckerASC _asc;
        Microphone _mic;
        /// <summary>
        /// May be held together with _asc or _mic once a template row has been given a live source.
        /// Edits then go to both.
        /// </summary>
        TemplateDASC _template;

        /// <summary>
        /// The normal back colour is used while a live source is attached. The light grey one marks
        /// a row with no source.
        /// </summary>
        static Color _defaultColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
        static Color _naColor = System.Drawing.Color.LightGray;

        /// <summary>
        /// Shared setup for every constructor. It must run before any child control is touched,
        /// because InitializeComponent creates them.
        /// </summary>
        private void Common()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// A null asc leaves the row with no source and no template.
        /// </summary>
        public Trigger(DuckerASC asc)
        {
            Common();
            SetASC(asc);
        }

        void _asc_NameChanged(string name)
        {
            label1.Text = name;
        }

        public Trigger(Microphone asc)
        {
            Common();
            SetMicrophone(asc);
        }

        /// <summary>
        /// Also true when _template is null, so a row built from a null source counts as a
        /// template.
        /// </summary>
        private bool _isTemplate { get { return _asc == null && _mic == null; } }

        public Trigger(TemplateDASC asc)
        {
            // Save is set back to false by SetFalse when the row is removed.
            asc.Save = true;
            Common();
            _template = asc;
            onOffButton1.IsOn = _template.TriggerOn;
            label1.Text = _template.DisplayName;
            // The hidden track bar's Maximum is 1000, so thresholds are scaled by 1000 and
            // truncated; 0.4567 becomes 456. A TrackBar throws if Value exceeds Maximum, so
            // thresholds above 1 fail here.
            noFocusTrackBar1.Value = (int)(_template.TriggerThreshold * 1000);
            customTrackBar1.RightVal = _template.DynamicThreshold;
            customTrackBar1.LeftVal = _template.TriggerThreshold;
            peakBar1.Type = PeakBar.BarType.Trigger;
            pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            pictureBoxWI1.Image = Properties.Resources.na;
            // Template rows start greyed out with the "na" image, the same look that Disable gives
            // a row whose source has gone.
            this.BackColor = _naColor;
        }

        private void SetASC(DuckerASC asc)
        {
            _asc = asc;
            if (_asc != null)
            {
                // Marks the source as used by a trigger. SetFalse clears the mark on removal.
                _asc.Trigger = true;
                onOffButton1.IsOn = _asc.TriggerOn;
                // These handlers are detached again in SetFalse. Without that, the source would
                // keep calling into a removed row.
                _asc.ProcessClosed += _asc_ProcessClosed;
                _asc.ParentRemoved += _asc_ParentRemoved;
                label1.Text = _asc.Name;
                _asc.NameChanged += _asc_NameChanged;
                noFocusTrackBar1.Value = (int)(_asc.TriggerThreshold * 1000);
                customTrackBar1.RightVal = _asc.DynamicThreshold;
                customTrackBar1.LeftVal = _asc.TriggerThreshold;
                peakBar1.Type = PeakBar.BarType.Trigger;
                pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // SetPicture also resets the back colour, undoing the grey of a template row that
                // this source is being attached to.
                SetPicture();
            }
        }

        private void SetMicrophone(Microphone asc)
        {
            _mic = asc;
            if (_mic != null)
            {
                _mic.Trigger = true;
                onOffButton1.IsOn = _mic.TriggerOn;
                // A microphone only reports device removal. It has no name-change or
                // process-closed events to follow.
                _mic.DeviceRemoved += _mic_DeviceRemoved;
                label1.Text = _mic.Name;
                noFocusTrackBar1.Value = (int)(_mic.TriggerThreshold * 1000);
                customTrackBar1.RightVal = _mic.DynamicThreshold;
                customTrackBar1.LeftVal = _mic.TriggerThreshold;
                peakBar1.Type = PeakBar.BarType.Trigger;
                pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                pictureBoxWI1.Image = Properties.Resources.microphone;
                this.BackColor = _defaultColor;
            }
        }

        /// <summary>
        /// Matches exact runtime types only, so a subclass of either type is ignored, as are null
        /// and any other object. TriggerList uses this to attach a live source to an existing
        /// template row.
        /// </summary>
        public void SetSource(object o)
        {
            if (o != null)
            {
                if (o.GetType() == typeof(DuckerASC))
                {
                    SetASC(o as DuckerASC);
                }
                else if (o.GetType() == typeof(Microphone))
                {
                    SetMicrophone(o as Microphone);
                }
            }
        }

        /// <summary>
        /// Only swaps the reference. The displayed name, thresholds and on/off state are not
        /// refreshed from the new template.
        /// </summary>
        public void SetRealTemplate(TemplateDASC template)
        {
            _template = template;
        }

        /// <summary>
        /// Copies the peak, DF and filter settings from source into the held template. Thresholds,
        /// on/off state and name are left alone. _template must already be set.
        /// </summary>
        public void SetFunctionsAndFilter(TemplateDASC source)
        {
            _template.Peak_LimitControl = source.Peak_LimitControl;
            _template.Peak_ReleaseFormula = source.Peak_ReleaseFormula;
            _template.Peak_ReleasePower = source.Peak_ReleasePower;
            _template.Peak_ReleasePower2 = source.Peak_ReleasePower2;

            _template.DF_AttackFormula = source.DF_AttackFormula;
            _template.DF_AttackLength = source.DF_AttackLength;
            _template.DF_AttackPower = source.DF_AttackPower;
            _template.DF_DuckLevel = source.DF_DuckLevel;
            _template.DF_TotalLength = source.DF_TotalLength;
            _template.DF_LimitControl = source.DF_LimitControl;
            _template.DF_ReleaseFormula = source.DF_ReleaseFormula;
            _template.DF_ReleaseLength = source.DF_ReleaseLength;
            _template.DF_ReleasePower = source.DF_ReleasePower;
            _template.DF_ReleasePower2 = source.DF_ReleasePower2;
            _template.DF_SustainLength = source.DF_SustainLength;

            _template.InputCoefficients = source.InputCoefficients;
            _template.Multiplier = source.Multiplier;
            _template.OutputCoefficients = source.OutputCoefficients;
        }

        /// <summary>
        /// The event may arrive off the UI thread. The field is cleared through InvokeAction so
        /// that it changes on the same thread that reads it in setPeak and the handlers.
        /// </summary>
        void _mic_DeviceRemoved()
        {
            // With _mic null the row becomes a template row again, so a later addTrigger with a
            // matching Identifier can reattach a source.
            InvokeAction(new Action(() => _mic = null));
            Disable();
        }


        void _asc_ParentRemoved()
        {
            InvokeAction(new Action(() => _asc = null));
            Disable();
        }

        void _asc_ProcessClosed(DuckerASC dasc)
        {
            InvokeAction(new Action(() => _asc = null));
            Disable();
        }

        /// <summary>
        /// The label falls back to the template's display name, so this relies on _template being
        /// set.
        /// </summary>
        private void Disable()
        {
            InvokeAction(new Action(() =>
            {
                pictureBoxWI1.Image = Properties.Resources.na;
                label1.Text = _template.DisplayName;
                this.BackColor = _naColor;
            }));
        }

        void _asc_ThresholdChanged()
        {
            try
            {
                if (_asc != null)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new Action(() =>
                        {
                            customTrackBar1.LeftVal = _asc.TriggerThreshold;
                            customTrackBar1.RightVal = _asc.DynamicThreshold;
                        }));
                    }
                    else
                    {
                        customTrackBar1.LeftVal = _asc.TriggerThreshold;
                        customTrackBar1.RightVal = _asc.DynamicThreshold;
                    }
                }
                else if (_mic != null)
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new Action(() =>
                        {
                            customTrackBar1.LeftVal = _mic.TriggerThreshold;
                            customTrackBar1.RightVal = _mic.DynamicThreshold;
                        }));
                    }
                    else
                    {
                        customTrackBar1.LeftVal = _mic.TriggerThreshold;
                        customTrackBar1.RightVal = _mic.DynamicThreshold;
                    }
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Requires _asc to be set.
        /// </summary>
        private void SetPicture()
        {
            this.BackColor = _defaultColor;
            // A ProcessID of 0 gets the generic speaker image instead of a program icon.
            if (_asc.ProcessID == 0)
            {
                pictureBoxWI1.Image = Properties.Resources.speaker;
            }
            else
            {
                try
                {
                    // Takes the icon of the process's main executable. Any exception, such as the
                    // process having exited or its module being unreadable, falls back to the
                    // speaker image.
                    using (Process p = Process.GetProcessById(_asc.ProcessID))
                    {
                        Icon ico = Icon.ExtractAssociatedIcon(p.MainModule.FileName);
                        if (ico != null)
                        {
                            pictureBoxWI1.Image = ico.ToBitmap();
                            // ToBitmap produces a separate bitmap, so the icon can be disposed
                            // once it has been converted.
                            ico.Dispose();
                        }
                    }
                }
                catch
                {
                    pictureBoxWI1.Image = Properties.Resources.speaker;
                }
            }
        }

        /// <summary>
        /// Called for each row on every TriggerList.setPeaks pass. Only one branch runs, preferring
        /// the live ASC, then the microphone, then the template.
        /// </summary>
        public void setPeak()
        {
            if (_asc != null)
            {
                peakBar1.Redraw(_asc.Peak, _asc.ChangingThreshold);
                // Values are written only when they differ, so the track bar is not reassigned on
                // every pass when nothing has changed.
                if (customTrackBar1.RightVal != _asc.DynamicThreshold)
                {
                    customTrackBar1.RightVal = _asc.DynamicThreshold;
                }
                if (customTrackBar1.LeftVal != _asc.TriggerThreshold)
                {
                    customTrackBar1.LeftVal = _asc.TriggerThreshold;
                }
                // The second handle, which edits DynamicThreshold, shows only while dynamic or
                // high/low mode is on and the default trigger is off.
                customTrackBar1.TwoButtons = (_asc.DynamicOn || _asc.HighLowOn) && !_asc.DefaultTrigger;
            }
            else if (_mic != null)
            {
                peakBar1.Redraw(_mic.Peak, _mic.ChangingThreshold);
                if (customTrackBar1.RightVal != _mic.DynamicThreshold)
                {
                    customTrackBar1.RightVal = _mic.DynamicThreshold;
                }
                if (customTrackBar1.LeftVal != _mic.TriggerThreshold)
                {
                    customTrackBar1.LeftVal = _mic.TriggerThreshold;
                }
                customTrackBar1.TwoButtons = (_mic.DynamicOn || _mic.HighLowOn) && !_mic.DefaultTrigger;
                
            }
            else if (_template != null)
            {
                // A template has no signal, so its bar draws a peak of 0 against its trigger
                // threshold.
                peakBar1.Redraw(0f, _template.TriggerThreshold);
                if (customTrackBar1.RightVal != _template.DynamicThreshold)
                {
                    customTrackBar1.RightVal = _template.DynamicThreshold;
                }
                if (customTrackBar1.LeftVal != _template.TriggerThreshold)
                {
                    customTrackBar1.LeftVal = _template.TriggerThreshold;
                }
                customTrackBar1.TwoButtons = (_template.DynamicOn || _template.HighLowOn) && !_template.DefaultTrigger;
            }
        }

        private void closeButton1_MouseClick(object sender, MouseEventArgs e)
        {
            Remove();
        }

        /// <summary>
        /// Reverses the attach steps by clearing the Trigger flags and detaching the event
        /// handlers. The template is cleared as well, even when a live source is also held.
        /// </summary>
        private void SetFalse()
        {
            if (_asc != null)
            {
                _asc.Trigger = false;
                _asc.ProcessClosed -= _asc_ProcessClosed;
                _asc.ParentRemoved -= _asc_ParentRemoved;
                _asc.NameChanged -= _asc_NameChanged;
            }
            else if (_mic != null)
            {
                _mic.Trigger = false;
                _mic.DeviceRemoved -= _mic_DeviceRemoved;
            }
            if (_template != null)
            {
                _template.Trigger = false;
                _template.Save = false;
            }
        }

        /// <summary>
        /// Subscribers, such as TriggerList.t_Removed, take the row out of the list. The row does
        /// not remove itself from its parent.
        /// </summary>
        public void Remove()
        {
            SetFalse();
            if (Removed != null)
            {
                Removed(this);
            }
        }
        public delegate void RemovedEventHandler(object sender);
        public event RemovedEventHandler Removed;

        private void cogWheelButton1_MouseClick(object sender, MouseEventArgs e)
        {
            if (SettingsClicked != null)
            {
                SettingsClicked(this);
            }
        }

        /// <summary>
        /// Wired to the hidden track bar's Scroll event. Its Value is divided by 1000, so 250
        /// becomes a threshold of 0.25.
        /// </summary>
        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (_asc != null)
            {
                // The live source is updated first, and the template is then updated too when
                // present. This is the same split as in the other edit handlers.
                _asc.TriggerThreshold = (float)(noFocusTrackBar1.Value / 1000.0);
            }
            else if (_mic != null)
            {
                _mic.TriggerThreshold = (float)(noFocusTrackBar1.Value / 1000.0);
            }
            if (_template != null)
            {
                _template.TriggerThreshold = (float)(noFocusTrackBar1.Value / 1000.0);
            }
        }

        /// <summary>
        /// Name, Source and Identifier all use the same priority: ASC, then microphone, then
        /// template. With none of them set, the strings are empty and Source is null.
        /// </summary>
        public string TriggerName
        {
            get
            {
                if (_asc != null)
                {
                    return _asc.Name;
                }
                else if (_mic != null)
                {
                    return _mic.Name;
                }
                else if (_template != null)
                {
                    return _template.DisplayName;
                }

                return "";
            }
        }

        public object Source
        {
            get
            {
                if (_asc != null)
                {
                    return _asc;
                }
                else if (_mic != null)
                {
                    return _mic;
                }
                else if (_template != null)
                {
                    return _template;
                }
                return null;
            }
        }

        /// <summary>
        /// TriggerList.addTrigger compares this value to match a new live trigger with an existing
        /// template row.
        /// </summary>
        public string Identifier
        {
            get
            {
                if (_asc != null)
                {
                    return _asc.ASCID;
                }
                else if (_mic != null)
                {
                    return _mic.GetIdentifier();
                }
                else if (_template != null)
                {
                    return _template.TemplateID;
                }

                return "";
            }
        }

        public bool IsTemplate { get { return _isTemplate; } }

        public event SettingsEventHandler SettingsClicked;

        public delegate void SettingsEventHandler(object sender);

        /// <summary>
        /// The label's maximum width runs from its left edge up to 3 px before the on/off button,
        /// which is anchored to the right. At the default width of 300 that is 213 − 45 − 3 = 165
        /// px. The label's height is capped at the icon's height.
        /// </summary>
        private void Trigger_Resize(object sender, EventArgs e)
        {
            label1.MaximumSize = new System.Drawing.Size(onOffButton1.Location.X - label1.Location.X - 3, pictureBoxWI1.Size.Height);
        }

        /// <summary>
        /// Copies the button's IsOn value after the click to the live source and, when present, the
        /// template.
        /// </summary>
        private void onOffButton1_MouseClick(object sender, MouseEventArgs e)
        {
            if (_asc != null)
            {
                _asc.TriggerOn = onOffButton1.IsOn;
            }
            else if (_mic != null)
            {
                _mic.TriggerOn = onOffButton1.IsOn;
            }
            if (_template != null)
            {
                _template.TriggerOn = onOffButton1.IsOn;
            }
        }

        /// <summary>
        /// The left handle edits TriggerThreshold and the right handle edits DynamicThreshold,
        /// matching how setPeak and the constructors fill them.
        /// </summary>
        private void customTrackBar1_LeftChanged(float f)
        {
            if (_asc != null)
            {
                _asc.TriggerThreshold = f;
            }
            else if (_mic != null)
            {
                _mic.TriggerThreshold = f;
            }
            if (_template != null)
            {
                _template.TriggerThreshold = f;
            }
        }

        private void customTrackBar1_RightChanged(float f)
        {
            if (_asc != null)
            {
                _asc.DynamicThreshold = f;
            }
            else if (_mic != null)
            {
                _mic.DynamicThreshold = f;
            }
            if (_template != null)
            {
                _template.DynamicThreshold = f;
            }
        }

        /// <summary>
        /// Clicking the name copies the row's Identifier to the clipboard.
        /// </summary>
        private void label1_Click(object sender, EventArgs e)
        {
            try
            {
                // Clipboard.SetText throws for an empty string and when the clipboard is busy.
                // Both cases are swallowed here.
                Clipboard.SetText(this.Identifier);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs the action on the UI thread. Invoke blocks the calling thread until the action has
        /// finished.
        /// </summary>
        private void InvokeAction(Action a)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(a);
            }
            else
            {
                a();
            }
        }
    }
}
