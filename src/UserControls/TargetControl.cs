/*
 * A panel for one audio source, either a DuckerASC or a Microphone, optionally paired with a
 * TemplateDASC that stores the same settings. Setup copies the source's name, on/off state, duck
 * threshold and min/max volume into the child controls and subscribes to the source's events. User
 * edits on the track bar, peak bar and on/off button are written back to the live source and, when
 * present, to the template. The level bars move only when Tick is called. When the source goes
 * away, its field is cleared on the UI thread and the panel switches to the template look; Remove
 * unsubscribes before raising Removed.
 */
using DuckerLibrary;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace UserControls
{
    public partial class Target : UserControl
    {
        /// <summary>
        /// Background for a panel bound to a live source; _naColor marks a template-only or lost
        /// source.
        /// </summary>
        private static Color _defaultColor = SystemColors.Control;

        private static Color _naColor = System.Drawing.Color.LightGray;

        /// <summary>
        /// Only one live source is used at a time, because every branch checks _asc before _mic.
        /// _template may be set alongside either one.
        /// </summary>
        private DuckerASC _asc = null;

        private Microphone _mic = null;

        private TemplateDASC _template = null;

        public delegate void RemovedEventHandler(object sender);

        /// <summary>
        /// Raised by Remove, with this panel as sender.
        /// </summary>
        public event RemovedEventHandler Removed;

        /// <summary>
        /// Must run first in every constructor: it creates the child controls, then replaces the
        /// Segments bar types set in the designer.
        /// </summary>
        private void Common()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.peakBar1.Type = PeakBar.BarType.MinMax;
            this.peakBar2.Type = PeakBar.BarType.Trigger;
        }

        /// <summary>
        /// The target flag is written to the source itself, so building a panel marks the source as
        /// a target by default.
        /// </summary>
        public Target(DuckerASC asc, bool target = true)
        {
            Common();
            this.SetASC(asc, target);
        }
        
        public Target(Microphone asc, bool target = true)
        {
            Common();
            this.SetMicrophone(asc, target);
        }

        /// <summary>
        /// True when no live source is attached, which also becomes the case after a removal
        /// handler clears _asc or _mic.
        /// </summary>
        private bool _isTemplate
        {
            get {
                return _asc == null && _mic == null;
            }
        }

        public Target(TemplateDASC asc)
        {
            // SetFalse clears Save again when the panel is removed.
            asc.Save = true;
            Common();
            _template = asc;
            label1.Text = _template.DisplayName;
            onOffButton1.IsOn = _template.TargetOn;
            // The threshold is scaled by the track bar's Maximum of 1000, so 0.25 becomes 250. A
            // threshold outside 0..1 makes the TrackBar.Value assignment throw.
            trackBar1.Value = (int)(_template.DuckThreshold * trackBar1.Maximum);
            peakBar1.Max = _template.MaxVolume;
            peakBar1.Min = _template.MinVolume;
            peakBar1.Changed += PeakBar1_Changed;
            pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            pictureBoxWI1.Image = UserControls.Properties.Resources.na;
            this.BackColor = _naColor;
        }

        /// <summary>
        /// A null source is stored and nothing else happens. Each source event subscribed here is
        /// removed again in SetFalse.
        /// </summary>
        private void SetASC(DuckerASC asc, bool target = true)
        {
            _asc = asc;
            if (_asc != null)
            {
                _asc.Target = target;
                label1.Text = _asc.Name;
                _asc.NameChanged += _asc_NameChanged;
                onOffButton1.IsOn = _asc.TargetOn;
                _asc.ProcessClosed += _asc_ProcessClosed;
                _asc.ParentRemoved += _asc_ParentRemoved;
                trackBar1.Value = (int)(_asc.DuckThreshold * trackBar1.Maximum);
                peakBar1.Max = _asc.MaxVolume;
                peakBar1.Min = _asc.MinVolume;
                peakBar1.Changed += PeakBar1_Changed;
                _asc.MinMaxChanged += _asc_MinMaxChanged;
                pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                SetPicture();

            }
        }

        private void SetMicrophone(Microphone asc, bool target = true)
        {
            _mic = asc;
            if (_mic != null)
            {
                _mic.Target = target;
                label1.Text = _mic.Name;
                onOffButton1.IsOn = _mic.TargetOn;
                _mic.DeviceRemoved += _mic_DeviceRemoved;
                trackBar1.Value = (int)(_mic.DuckThreshold * trackBar1.Maximum);
                peakBar1.Max = _mic.MaxVolume;
                peakBar1.Min = _mic.MinVolume;
                peakBar1.Changed += PeakBar1_Changed; ;
                _mic.MinMaxChanged += _mic_MinMaxChanged;
                pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                pictureBoxWI1.Image = UserControls.Properties.Resources.microphone;
                this.BackColor = _defaultColor;

            }
        }

        /// <summary>
        /// Only exact DuckerASC or Microphone types are accepted, since GetType is compared; null
        /// and any other object are ignored. An existing template stays attached, so later edits go
        /// to both the source and the template.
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

        public void SetRealTemplate(TemplateDASC template)
        {
            // Replaces the template reference only; the label and child controls are not refreshed
            // from it.
            _template = template;
        }

        private void _asc_NameChanged(string name)
        {
            label1.Text = _asc.Name;
        }

        public string Identifier
        {
            get
            {
                // Checks the live ASC first, then the microphone, then the template, and returns
                // an empty string when none is set; IsTarget and TargetName use the same order.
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

        public bool IsTemplate
        {
            get { return _isTemplate; }
        }

        public bool IsTarget
        {
            get
            {
                if (_asc != null)
                {
                    return _asc.Target;
                }
                else if (_mic != null)
                {
                    return _mic.Target;
                }
                return _template != null && _template.Target;
            }
        }

        private void SetPicture()
        {
            this.BackColor = _defaultColor;
            // Process ID 0 gets the speaker image; any other ID uses the icon of that process's
            // executable.
            if (_asc.ProcessID == 0)
            {
                pictureBoxWI1.Image = UserControls.Properties.Resources.speaker;
            }
            else
            {
                // Any exception, for example when the process has exited or its main module cannot
                // be read, falls back to the speaker image.
                try
                {
                    using (Process process = Process.GetProcessById(_asc.ProcessID))
                    {
                        Icon ico = Icon.ExtractAssociatedIcon(process.MainModule.FileName);
                        if (ico != null)
                        {
                            pictureBoxWI1.Image = ico.ToBitmap();
                            // ToBitmap produces a separate bitmap, so the icon can be disposed
                            // right after.
                            ico.Dispose();
                        }
                    }
                }
                catch
                {
                    pictureBoxWI1.Image = UserControls.Properties.Resources.speaker;
                }
            }
        }

        private void _mic_MinMaxChanged(object sender)
        {
            peakBar1.Min = _mic.MinVolume;
            peakBar1.Max = _mic.MaxVolume;
        }

        private void _asc_MinMaxChanged(object sender)
        {
            peakBar1.Min = _asc.MinVolume;
            peakBar1.Max = _asc.MaxVolume;
        }

        private void PeakBar1_Changed(object sender)
        {
            // Copies the bar's edited limits to the live source and also, separately, to the
            // template when one is attached.
            if (_asc != null)
            {
                _asc.MinVolume = peakBar1.Min;
                _asc.MaxVolume = peakBar1.Max;
            }
            else if(_mic != null)
            {
                _mic.MinVolume = peakBar1.Min;
                _mic.MaxVolume = peakBar1.Max;
            }
            if(_template != null)
            {
                _template.MinVolume = peakBar1.Min;
                _template.MaxVolume = peakBar1.Max;
            }
        }

        public void Tick()
        {
            // A template-only panel shows its stored original volume and a zero peak against its
            // threshold.
            if(_asc != null)
            {
                peakBar1.Redraw(_asc.Volume, -1);
                peakBar2.Redraw(_asc.Peak, _asc.DuckThreshold);
            }
            else if(_mic != null)
            {
                peakBar1.Redraw(_mic.Volume, -1);
                peakBar2.Redraw(_mic.Peak, _mic.DuckThreshold);
            }
            else if(_template != null)
            {
                peakBar1.Redraw(_template.OriginalVolume, -1);
                peakBar2.Redraw(0, _template.DuckThreshold);
            }
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            if (_asc != null)
            {
                // The float cast keeps the division from truncating: 250 of 1000 gives 0.25, not
                // 0.
                _asc.DuckThreshold = trackBar1.Value / (float)trackBar1.Maximum;
            }
            else if(_mic != null)
            {
                _mic.DuckThreshold = trackBar1.Value / (float)trackBar1.Maximum;
            }
            if (_template != null)
            {
                _template.DuckThreshold = trackBar1.Value / (float)trackBar1.Maximum;
            }
        }

        private void Target_Resize(object sender, EventArgs e)
        {
            // Caps the label at the space left of the on/off button, less 3 pixels, and at the
            // icon's height; at the designer positions that width is 239 - 45 - 3 = 191.
            label1.MaximumSize = new Size(onOffButton1.Location.X - label1.Location.X - 3, pictureBoxWI1.Size.Height);
        }

        private void closeButton1_MouseClick(object sender, MouseEventArgs e)
        {
            this.Remove();
        }

        public string TargetName
        {
            get {
                if (_asc != null)
                {
                    return _asc.Name;
                }
                else if (_mic != null)
                {
                    return _mic.Name;
                }
                if (_template != null)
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
                return null;
            }
        }

        private void SetFalse()
        {
            // Clears the target flag and detaches every source handler that SetASC or
            // SetMicrophone added, so the source stops calling into this panel. For a template it
            // also clears Save, undoing the template constructor.
            if (_asc != null)
            {
                _asc.Target = false;
                _asc.NameChanged -= _asc_NameChanged;
                _asc.ProcessClosed -= _asc_ProcessClosed;
                _asc.ParentRemoved -= _asc_ParentRemoved;
                _asc.MinMaxChanged -= _asc_MinMaxChanged;
            }
            else if(_mic != null)
            {
                _mic.Target = false;
                _mic.DeviceRemoved -= _mic_DeviceRemoved;
                _mic.MinMaxChanged -= _mic_MinMaxChanged;
            }
            if (_template != null)
            {
                _template.Target = false;
                _template.Save = false;
            }
        }

        public void Remove()
        {
            // Does not take the panel off its parent itself; it only detaches the source and
            // raises Removed.
            SetFalse();
            if(this.Removed != null)
            {
                this.Removed(this);
            }
        }

        private void _mic_DeviceRemoved()
        {
            // Source events may arrive on another thread, so the field is cleared on the UI thread
            // through InvokeAction. After that the panel counts as a template, and Tick shows
            // template values.
            InvokeAction(new Action(() => _mic = null));
            Disable();
        }

        private void _asc_ParentRemoved()
        {
            InvokeAction(new Action(() => _asc = null));
            Disable();
        }

        private void _asc_ProcessClosed(DuckerASC dasc)
        {
            InvokeAction(new Action(() => _asc = null));
            Disable();
        }

        private void Disable()
        {
            // Reads _template.DisplayName unchecked, so a template must already be attached when a
            // source is lost, through the template constructor or SetRealTemplate.
            InvokeAction(new Action(() =>
            {
                this.pictureBoxWI1.Image = UserControls.Properties.Resources.na;
                this.label1.Text = _template.DisplayName;
                this.BackColor = _naColor;
            }));
        }

        private void onOffButton1_MouseClick(object sender, MouseEventArgs e)
        {
            // Copies the button's IsOn value after the click to the live source and to any
            // template.
            if (_asc != null)
            {
                _asc.TargetOn = onOffButton1.IsOn;
            }
            else if (_mic != null)
            {
                _mic.TargetOn = onOffButton1.IsOn;
            }
            if(_template != null)
            {
                _template.TargetOn = onOffButton1.IsOn;
            }
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        

        private void InvokeAction(Action a)
        {
            // Invoke blocks until the action has run on the thread that owns the control; when
            // already on that thread, the action runs directly.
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
