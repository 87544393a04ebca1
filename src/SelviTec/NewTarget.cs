/*
 * Shows a dialog for choosing a microphone or ASC that is not yet a target, and for tuning it with
 * live feedback. Edits go straight to the chosen object: peakBar2 and its events link the object's
 * min and max volume both ways, trackBar1 sets the duck threshold, and the checkboxes edit its
 * identifiers. When an item is selected, its GetTemplate snapshot is stored in template. That
 * snapshot is passed back to LoadSettings when the user picks another item or closes without OK.
 * timer1 redraws both bars from the selection's current Peak, DuckThreshold and Volume.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DuckerLibrary;

namespace SelviTec
{
    public partial class NewTarget : Form
    {
        /// <summary>
        /// The item that template belongs to; used to revert that item and to remove its
        /// MinMaxChanged subscription.
        /// </summary>
        private object PreviousSelection;
        /// <summary>
        /// Snapshot taken from PreviousSelection before the user edits it; passed to LoadSettings
        /// to undo those edits.
        /// </summary>
        private TemplateDASC template;

        private List<DuckerASC> ascList;
        private List<Microphone> micList;

        /// <summary>
        /// Checkboxes created by the last LoadIdentifier call, kept so the next call can remove and
        /// dispose them.
        /// </summary>
        private List<CheckBox> prevBoxes=new List<CheckBox>();

        public NewTarget(List<DuckerASC> inAscList, List<Microphone> inMicList)
        {
            InitializeComponent();
            ascList = inAscList;
            micList = inMicList;
            // Starts as None so that NewTarget_FormClosing treats any close as a cancel unless
            // button1_Click has set OK.
            this.DialogResult = DialogResult.None;
        }

        private void NewTarget_Load(object sender, EventArgs e)
        {
            // Microphones come first, then ASCs, each sorted by ToString; null entries and
            // existing targets are skipped, and an ASC must also be active or inactive.
            var combobox1List = new List<Object>();
            combobox1List.AddRange(micList.FindAll(a => a != null && !a.Target).OrderBy(o => o.ToString()).ToList());
            combobox1List.AddRange(ascList.FindAll(a => a != null && !a.Target && (a.isActive || a.isInActive)).OrderBy(o => o.ToString()).ToList());
            // Detached so that binding the DataSource does not run comboBox1_SelectedIndexChanged;
            // the code below sets up the first item itself.
            comboBox1.SelectedIndexChanged -= comboBox1_SelectedIndexChanged;
            comboBox1.DataSource = combobox1List;
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;

            // With an empty list there is no selection, so the bars keep their designer values and
            // no checkboxes are built.
            if (comboBox1.Items.Count > 0 && GetSelected() != null)
            {
                comboBox1.SelectedIndex = 0;
                if (GetSelected().GetType() == typeof(DuckerASC))
                {
                    var ducker = GetSelected() as DuckerASC;
                    peakBar2.Min = ducker.MinVolume;
                    peakBar2.Max = ducker.MaxVolume;
                }
                else if (GetSelected().GetType() == typeof(Microphone))
                {
                    var mic = GetSelected() as Microphone;
                    peakBar2.Min = mic.MinVolume;
                    peakBar2.Max = mic.MaxVolume;
                }
                // Records the first item as PreviousSelection and stores its undo snapshot.
                SetTemplate();
            }

            peakBar1.Type = UserControls.PeakBar.BarType.Trigger;
            peakBar2.Type = UserControls.PeakBar.BarType.MinMax;

            // Subscribed only after the first Min and Max are assigned, the same
            // assign-then-subscribe order used in comboBox1_SelectedIndexChanged.
            peakBar2.Changed += PeakBar2_Changed;

            if (GetSelected() != null)
            {
                if (GetSelected().GetType() == typeof(DuckerASC))
                {
                    GetSelectedASC().MinMaxChanged += MinMaxChanged;
                    LoadIdentifier(GetSelectedASC().SelectedIdentifiers);
                }
                else if (GetSelected().GetType() == typeof(Microphone))
                {
                    GetSelectedMic().MinMaxChanged += MinMaxChanged;
                    LoadIdentifier(null);
                }
            }
        }

        private void NewTarget_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds one checkbox per DuckerASC.IdentifierTypes entry. Each box sits at peakBar2.Y +
        /// 40 + (i - 1) * 20, so with Y = 77 the boxes land at 97, 117, 137 and so on. Microphone
        /// boxes are disabled. ASC boxes start checked when their text is in selectedIdentifiers.
        /// </summary>
        private void LoadIdentifier(List<string> selectedIdentifiers)
        {
            this.SuspendLayout();
            // Without this, each selection change would stack another set of boxes on the form.
            foreach (var box in prevBoxes)
            {
                this.Controls.Remove(box);
                box.Dispose();
            }
            prevBoxes.Clear();
            for (int i = 0; i < DuckerASC.IdentifierTypes.Length; i++)
            {
                var checkbox1 = new CheckBox();
                checkbox1.Text = DuckerASC.IdentifierTypes[i];
                checkbox1.Location = new Point(10, peakBar2.Location.Y + 40 + (i - 1) * 20);
                if (GetSelected().GetType() == typeof(Microphone))
                {
                    checkbox1.Enabled = false;
                }
                else if (selectedIdentifiers != null)
                {
                    // Checked is set before CheckedChanged is attached below, so the starting
                    // state is not written back to the source.
                    checkbox1.Checked = selectedIdentifiers.Contains(checkbox1.Text);
                }
                checkbox1.CheckedChanged += CheckBox_CheckedChanged;
                prevBoxes.Add(checkbox1);
                this.Controls.Add(checkbox1);
            }

            // The form is sized 100 pixels past the last box; with three identifiers that is 137 +
            // 100 = 237. With no identifiers it falls back to peakBar2.Y + 100 = 177.
            this.Height = prevBoxes.Count > 0 ? prevBoxes[prevBoxes.Count - 1].Location.Y + 100 : peakBar2.Location.Y + 100;
            this.ResumeLayout();
        }

        /// <summary>
        /// Copies a box's state into the selected ASC's SelectedIdentifiers, or into a
        /// TemplateDASC's IDType. The Contains checks stop duplicate adds and removes of absent
        /// entries.
        /// </summary>
        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var checkbox1 = sender as CheckBox;
            if (GetSelected().GetType() == typeof(DuckerASC))
            {
                var realSelected = GetSelected() as DuckerASC;
                if (checkbox1.Checked)
                {
                    if (!realSelected.SelectedIdentifiers.Contains(checkbox1.Text))
                    {
                        realSelected.SelectedIdentifiers.Add(checkbox1.Text);
                    }
                } else
                {
                    if (realSelected.SelectedIdentifiers.Contains(checkbox1.Text))
                    {
                        realSelected.SelectedIdentifiers.Remove(checkbox1.Text);
                    }
                }
            } 
            else if (GetSelected().GetType() == typeof(Microphone))
            {
                var realSelected = GetSelected();
            }
            else if (GetSelected().GetType() == typeof(TemplateDASC))
            {
                var realSelected = GetSelected() as TemplateDASC;
                if (checkbox1.Checked)
                {
                    if (!realSelected.IDType.Contains(checkbox1.Text))
                    {
                        realSelected.IDType.Add(checkbox1.Text);
                    }
                }
                else
                {
                    if (realSelected.IDType.Contains(checkbox1.Text))
                    {
                        realSelected.IDType.Remove(checkbox1.Text);
                    }
                }
            } else
            {
                // Any other selection type only gets logged.
                Logger.Log.AddEntry("NewTrigger: Source type error.");
            }
        }

        /// <summary>
        /// Stores the current selection as PreviousSelection and takes its snapshot. For any other
        /// type it logs, and template keeps its old value.
        /// </summary>
        private void SetTemplate()
        {
            PreviousSelection = GetSelected();
            if (GetSelected() != null)
            {
                if (PreviousSelection.GetType() == typeof(DuckerASC))
                {
                    template = (PreviousSelection as DuckerASC).GetTemplate();
                } else
                    if (PreviousSelection.GetType() == typeof(Microphone))
                {
                    template = (PreviousSelection as Microphone).GetTemplate();
                } else
                {
                    Logger.Log.AddEntry("NewTarget: Source type error.");
                }
            }
        }

        /// <summary>
        /// Raised by the selected source; copies its current Min and Max volume into peakBar2.
        /// </summary>
        private void MinMaxChanged(object sender)
        {
            if (GetSelected().GetType() == typeof(DuckerASC))
            {
                var ducker = GetSelectedASC();
                if (ducker != null)
                {
                    peakBar2.Min = ducker.MinVolume;
                    peakBar2.Max = ducker.MaxVolume;
                }
            }
            else if (GetSelected().GetType() == typeof(Microphone))
            {
                var mic = GetSelectedMic();
                if (mic != null)
                {
                    peakBar2.Min = mic.MinVolume;
                    peakBar2.Max = mic.MaxVolume;
                }
            }
        }

        /// <summary>
        /// The reverse of MinMaxChanged: when the user drags peakBar2, its Min and Max are written
        /// into the selected source.
        /// </summary>
        private void PeakBar2_Changed(object sender)
        {
            if (GetSelected() != null)
            {
                if (GetSelected().GetType() == typeof(DuckerASC))
                {
                    var ducker = GetSelectedASC();
                    if (ducker != null)
                    {
                        ducker.MinVolume = peakBar2.Min;
                        ducker.MaxVolume = peakBar2.Max;
                    }
                }
                else if (GetSelected().GetType() == typeof(Microphone))
                {
                    var mic = GetSelectedMic();
                    if (mic != null)
                    {
                        mic.MinVolume = peakBar2.Min;
                        mic.MaxVolume = peakBar2.Max;
                    }
                }
            }
        }

        /// <summary>
        /// The as-cast gives null when the selection is the other type or absent.
        /// </summary>
        public DuckerASC GetSelectedASC()
        {
            return GetSelected() as DuckerASC;
        }
        public Microphone GetSelectedMic()
        {
            return GetSelected() as Microphone;
        }
        public Object GetSelected()
        {
            return comboBox1.SelectedItem != null ? comboBox1.SelectedItem : null;
        }
        /// <summary>
        /// Runs every 10 ms (the designer's Interval). peakBar1 shows Peak against DuckThreshold,
        /// and peakBar2 shows Volume with -1 as the second argument.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (GetSelected() != null)
            {
                if (GetSelected().GetType() == typeof(DuckerASC))
                {
                    var ducker = GetSelectedASC();
                    if (ducker != null)
                    {
                        peakBar1.Redraw(ducker.Peak, ducker.DuckThreshold);
                        peakBar2.Redraw(ducker.Volume, -1);
                    }

                }
                else if (GetSelected().GetType() == typeof(Microphone))
                {
                    var mic = GetSelectedMic();
                    if (mic != null)
                    {
                        peakBar1.Redraw(mic.Peak, mic.DuckThreshold);
                        peakBar2.Redraw(mic.Volume, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Hide, not Close, so the form and its selection stay available; the OK result later makes
        /// NewTarget_FormClosing keep the edits.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Hide();
        }

        /// <summary>
        /// Switching items discards edits to the old one: it is reset from template and
        /// unsubscribed. The new item is then loaded into peakBar2 and gets a fresh snapshot and
        /// checkbox set.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (template != null)
            {
                if (PreviousSelection.GetType() == typeof(DuckerASC))
                {
                    (PreviousSelection as DuckerASC).LoadSettings(template);
                    (PreviousSelection as DuckerASC).MinMaxChanged -= MinMaxChanged;
                } 
                else if (PreviousSelection.GetType() == typeof(Microphone))
                {
                    (PreviousSelection as Microphone).LoadSettings(template);
                    (PreviousSelection as Microphone).MinMaxChanged -= MinMaxChanged;
                }
            }
            // PreviousSelection is updated at the end, so until then it still points at the item
            // being left.
            if (GetSelected() != null)
            {
                if (GetSelected().GetType() == typeof(DuckerASC))
                {
                    var ducker = GetSelected() as DuckerASC;
                    // Both handlers are detached while the new values are loaded, so the load does
                    // not go through PeakBar2_Changed or MinMaxChanged. Detaching before
                    // reattaching also keeps the source to a single subscription.
                    peakBar2.Changed -= PeakBar2_Changed;
                    ducker.MinMaxChanged -= MinMaxChanged;

                    peakBar2.Min = ducker.MinVolume;
                    peakBar2.Max = ducker.MaxVolume;

                    peakBar2.Changed += PeakBar2_Changed;
                    ducker.MinMaxChanged += MinMaxChanged;
                    // Taken right after selection, before any user edit, so it is the undo point
                    // for this item.
                    template = ducker.GetTemplate();

                    LoadIdentifier(ducker.SelectedIdentifiers);
                } else if (GetSelected().GetType() == typeof(Microphone))
                {
                    var mic = GetSelected() as Microphone;
                    peakBar2.Changed -= PeakBar2_Changed;
                    mic.MinMaxChanged -= MinMaxChanged;

                    peakBar2.Min = mic.MinVolume;
                    peakBar2.Max = mic.MaxVolume;

                    peakBar2.Changed += PeakBar2_Changed;
                    mic.MinMaxChanged += MinMaxChanged;
                    template = mic.GetTemplate();

                    LoadIdentifier(null);
                } else
                {
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
            // The next selection change or close will revert and unsubscribe this item.
            PreviousSelection = GetSelected();
        }

        /// <summary>
        /// Sets DuckThreshold to Value / Maximum, a value from 0 to 1; 250 / 1000 gives 0.25. The
        /// float casts prevent integer division, which would give 0 for every value below 1000.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            if (GetSelected() != null)
            {
                if (GetSelected().GetType() == typeof(DuckerASC))
                {
                    var ducker = GetSelectedASC();
                    if (ducker != null)
                    {
                        ducker.DuckThreshold = ((float)trackBar1.Value / (float)trackBar1.Maximum);
                    }

                }
                else if (GetSelected().GetType() == typeof(Microphone))
                {
                    var mic = GetSelectedMic();
                    if (mic != null)
                    {
                        mic.DuckThreshold = ((float)trackBar1.Value / (float)trackBar1.Maximum);
                    }
                }
            }
        }

        /// <summary>
        /// Any close without OK, such as the title-bar button, resets the last selected item from
        /// its snapshot.
        /// </summary>
        private void NewTarget_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
            {
                if (PreviousSelection != null)
                {
                    if (PreviousSelection.GetType() == typeof(DuckerASC))
                    {
                        (PreviousSelection as DuckerASC).LoadSettings(template);
                    }
                    else if (PreviousSelection.GetType() == typeof(Microphone))
                    {
                        (PreviousSelection as Microphone).LoadSettings(template);
                    }
                }
            }
            // The subscription is removed whatever the result, so the source stops calling back
            // into the closed form.
            if (PreviousSelection is DuckerASC)
                (PreviousSelection as DuckerASC).MinMaxChanged -= MinMaxChanged;
            else if (PreviousSelection is Microphone)
                (PreviousSelection as Microphone).MinMaxChanged -= MinMaxChanged;
            // Stopped and disposed so the timer stops ticking and redrawing controls on a closing
            // form.
            timer1.Stop();
            timer1.Dispose();
        }
    }
}
