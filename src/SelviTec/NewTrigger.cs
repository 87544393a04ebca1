/*
 * A dialog for picking a trigger source and editing its trigger settings: a microphone, a
 * DuckerASC, or a TemplateDASC when editing an existing trigger. The constructors fill the source
 * list, LoadSettings copies the first source's settings into the controls, and SetTemplate records
 * that source with a snapshot of its settings. Control handlers then write each change straight
 * into the selected object. The snapshot is written back into that object when the user switches
 * to another source or closes without Confirm. A 10 ms timer redraws the peak bar from the
 * selected source's live level and threshold.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelviTec
{
    public partial class NewTrigger : Form
    {
        /// <summary>
        /// Lists the given microphone first, if it is not null and not already a trigger, followed
        /// by every DuckerASC whose Trigger is false. The null check applies to the microphone
        /// only, so a null entry in ascList would make the lambda throw.
        /// </summary>
        public NewTrigger(List<DuckerLibrary.DuckerASC> ascList, DuckerLibrary.Microphone mic)
        {
            InitializeComponent();
            labelSource.Visible = false;
            List<object> temp = new List<object>();

            if (mic != null && mic.Trigger == false)
                temp.Add(mic);

            temp.AddRange(ascList.FindAll(a => a.Trigger == false));
            comboBox1.DataSource = temp;

            // LoadSettings reads whatever item the binding has made current, and it subscribes the
            // selection-changed handler as its last step.
            LoadSettings();

            // Stays None until Confirm is pressed; FormClosing treats anything other than OK as a
            // cancel and restores the snapshot.
            DialogResult = DialogResult.None;

            if (comboBox1.Items.Count > 0)
            {
                comboBox1.SelectedIndex = 0;
                // SetTemplate must follow the selection, because the selection handler and
                // FormClosing read PreviousSelection and template, which it fills.
                SetTemplate();
            }
        }

        /// <summary>
        /// List variant of the constructor: microphones come first, sorted by their ToString text,
        /// then the DuckerASC entries sorted the same way. Null entries and sources that are
        /// already triggers are dropped, and a DuckerASC is listed only if isActive or isInActive
        /// is set.
        /// </summary>
        public NewTrigger(List<DuckerLibrary.DuckerASC> ascList, List<DuckerLibrary.Microphone> mics)
        {
            InitializeComponent();
            labelSource.Visible = false;
            List<object> temp = new List<object>();

            temp.AddRange(mics.FindAll(a => a != null && a.Trigger == false).OrderBy(o => o.ToString()).ToList());
            temp.AddRange(ascList.FindAll(a => a != null && a.Trigger == false && (a.isActive || a.isInActive)).OrderBy(o => o.ToString()).ToList());            

            comboBox1.DataSource = temp;

            LoadSettings();

            DialogResult = DialogResult.None;

            if (comboBox1.Items.Count > 0)
            {
                comboBox1.SelectedIndex = 0;
                SetTemplate();
            }
        }

        /// <summary>
        /// Edit mode for an existing trigger. Its source is the only item, the combo box is hidden,
        /// and the label shows the source's name instead.
        /// </summary>
        public NewTrigger(UserControls.Trigger _t)
        {
            InitializeComponent();
            this.Text = "Trigger settings";
            comboBox1.Items.Add(_t.Source);
            // The index is set before LoadSettings subscribes comboBox1_SelectedIndexChanged, so
            // this selection raises no restore-and-reload pass.
            comboBox1.SelectedIndex = 0;
            labelSource.Visible = true;
            comboBox1.Visible = false;
            // Caps the label at the client width minus 30 pixels while keeping its current height,
            // so a long name cannot grow the label past the form's edge.
            labelSource.MaximumSize = new Size(ClientSize.Width - 30, labelSource.Height);
            LoadSettings();
            DialogResult = DialogResult.None;

            SetTemplate();
        }

        /// <summary>
        /// Rebuilds the Identifier tab with one check box per entry in DuckerASC.IdentifierTypes.
        /// The old boxes are disposed before the controls are cleared, because Clear only detaches
        /// them.
        /// </summary>
        void LoadIdentifier(List<string> selectedIdentifiers)
        {
            foreach (CheckBox box in tabPage4.Controls.OfType<CheckBox>().ToList())
                box.Dispose();
            tabPage4.Controls.Clear();
            for (int i = 0; i < DuckerLibrary.DuckerASC.IdentifierTypes.Length; i++)
            {
                CheckBox box = new CheckBox();
                box.Text = DuckerLibrary.DuckerASC.IdentifierTypes[i];
                // Rows are 20 pixels apart and start 20 pixels above 30. For example, i = 0 gives
                // y = 10, i = 1 gives 30 and i = 2 gives 50.
                box.Location = new Point(10, 30 + (i - 1) * 20);
                // For a microphone, the boxes are disabled and left unchecked, so
                // selectedIdentifiers is never read; that is why the microphone callers can pass
                // null.
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                    box.Enabled = false;
                else
                    box.Checked = selectedIdentifiers.Contains(box.Text);
                // The handler is attached after Checked is set, so the initial state does not
                // write anything back into the source.
                box.CheckedChanged += CheckBox_CheckedChanged;
                tabPage4.Controls.Add(box);
            }
        }

        
        /// <summary>
        /// Keeps the selected source's identifier list in step with one Identifier check box, using
        /// the box text as the entry. A DuckerASC keeps the list in SelectedIdentifiers and a
        /// TemplateDASC in IDType. The Contains checks keep the list free of duplicates and make
        /// removing an absent entry a no-op. A microphone is left unchanged, and any other type is
        /// logged.
        /// </summary>
        void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox tempBox = sender as CheckBox;
            if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
            {
                DuckerLibrary.DuckerASC asc = getSelectedSource() as DuckerLibrary.DuckerASC;
                if (tempBox.Checked)
                {
                    if (!asc.SelectedIdentifiers.Contains(tempBox.Text))
                        asc.SelectedIdentifiers.Add(tempBox.Text);
                }
                else
                    if (asc.SelectedIdentifiers.Contains(tempBox.Text))
                    asc.SelectedIdentifiers.Remove(tempBox.Text);
            }
            else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
            {
                DuckerLibrary.Microphone mic = getSelectedSource() as DuckerLibrary.Microphone;
                //use default ID Type
            }
            else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
            {
                DuckerLibrary.TemplateDASC tmp = getSelectedSource() as DuckerLibrary.TemplateDASC;
                if (tempBox.Checked)
                {
                    if (!tmp.IDType.Contains(tempBox.Text))
                        tmp.IDType.Add(tempBox.Text);
                }
                else
                    if (tmp.IDType.Contains(tempBox.Text))
                    tmp.IDType.Remove(tempBox.Text);
            }
            else
                Logger.Log.AddEntry("NewTrigger: Source type error.");
        }
        

        /// <summary>
        /// Copies the selected source's settings into every editor control. When nothing is
        /// selected it only sets the bar type and subscribes the selection handler. Each
        /// constructor calls this once, so the selection handler is attached exactly once.
        /// </summary>
        void LoadSettings()
        {
            peakBar1.Type = UserControls.PeakBar.BarType.Trigger;
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    DuckerLibrary.DuckerASC duckerASC = getSelectedSource() as DuckerLibrary.DuckerASC;

                    LoadIdentifier(duckerASC.SelectedIdentifiers);

                    labelSource.Text = duckerASC.Name;
                    abox1.Function = duckerASC.PeakFunction;
                    // A source without a duck function gets editor defaults instead: no attack,
                    // 0.5 sustain, 0.5 release and 0.1 duck percent.
                    if (duckerASC.Function != null)
                        asRbox1.Function = duckerASC.Function;
                    else
                    {
                        asRbox1.AttackLength = 0f;
                        asRbox1.SustainLength = 0.5f;
                        asRbox1.ReleaseLength = 0.5f;
                        asRbox1.DuckPercent = 0.1f;
                    }
                    radioButton1.Checked = duckerASC.DefaultTrigger;
                    peakSmoothingControl1.SetFilter(duckerASC.Filter);
                    // The hidden track bar runs from 0 to 1000, so the threshold is scaled and
                    // truncated. For example, 0.25 becomes 250 and 0.2567 becomes 256.
                    noFocusTrackBar1.Value = (int)(duckerASC.TriggerThreshold * noFocusTrackBar1.Maximum);
                    checkBox1.Checked = duckerASC.HighLowOn;
                    checkBoxDynamic.Checked = duckerASC.DynamicOn;
                    customTrackBar1.RightVal = duckerASC.DynamicThreshold;
                    // The left handle carries the trigger threshold and the right handle the
                    // dynamic (or release) threshold; the two track-bar change handlers write them
                    // back to the same fields.
                    customTrackBar1.LeftVal = duckerASC.TriggerThreshold;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    DuckerLibrary.Microphone mic = getSelectedSource() as DuckerLibrary.Microphone;

                    // Microphones have no identifier selection, and LoadIdentifier disables the
                    // boxes for them, so null is accepted.
                    LoadIdentifier(null);

                    labelSource.Text = mic.Name;
                    abox1.Function = mic.PeakFunction;
                    if (mic.Function != null)
                        asRbox1.Function = mic.Function;
                    else
                    {
                        asRbox1.AttackLength = 0f;
                        asRbox1.SustainLength = 0.5f;
                        asRbox1.ReleaseLength = 0.5f;
                        asRbox1.DuckPercent = 0.1f;
                    }
                    radioButton1.Checked = mic.DefaultTrigger;
                    peakSmoothingControl1.SetFilter(mic.Filter);
                    noFocusTrackBar1.Value = (int)(mic.TriggerThreshold * noFocusTrackBar1.Maximum);
                    checkBox1.Checked = mic.HighLowOn;
                    checkBoxDynamic.Checked = mic.DynamicOn;
                    customTrackBar1.RightVal = mic.DynamicThreshold;
                    customTrackBar1.LeftVal = mic.TriggerThreshold;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    // A template stores its functions and filter as flat fields, so fresh
                    // PeakFunction, DuckFunction and PeakFilter objects are built from them for
                    // the editor controls.
                    DuckerLibrary.TemplateDASC tmp = getSelectedSource() as DuckerLibrary.TemplateDASC;

                    LoadIdentifier(tmp.IDType);

                    labelSource.Text = tmp.DisplayName;

                    DuckerLibrary.PeakFunction pf = new DuckerLibrary.PeakFunction();
                    pf.LimitControl = tmp.Peak_LimitControl;
                    // The formulas are stored as ints and cast to the Formula enum here.
                    // Abox1_Changed and AsRbox1_Changed cast them back to int.
                    pf.ReleaseFormula = (Functions.Function.Formula)tmp.Peak_ReleaseFormula;
                    pf.ReleasePower = tmp.Peak_ReleasePower;
                    pf.ReleasePower2 = tmp.Peak_ReleasePower2;
                    abox1.Function = pf;

                    DuckerLibrary.DuckFunction df = new DuckerLibrary.DuckFunction(false);
                    df.AttackFormula = (Functions.Function.Formula)tmp.DF_AttackFormula;
                    df.AttackLength = tmp.DF_AttackLength;
                    df.AttackPower = tmp.DF_AttackPower;
                    df.DuckPercent = tmp.DF_DuckLevel;
                    df.Length = tmp.DF_TotalLength;
                    df.LimitControl = tmp.DF_LimitControl;
                    df.ReleaseFormula = (Functions.Function.Formula)tmp.DF_ReleaseFormula;
                    df.ReleaseLength = tmp.DF_ReleaseLength;
                    df.ReleasePower = tmp.DF_ReleasePower;
                    df.ReleasePower2 = tmp.DF_ReleasePower2;
                    df.SustainLength = tmp.DF_SustainLength;
                    asRbox1.Function = df;

                    radioButton1.Checked = tmp.DefaultTrigger;

                    DuckerLibrary.PeakFilter filter = new DuckerLibrary.PeakFilter(false);
                    filter.InputCoefficients = tmp.InputCoefficients;
                    filter.Multiplier = tmp.Multiplier;
                    filter.OutputCoefficients = tmp.OutputCoefficients;
                    peakSmoothingControl1.SetFilter(filter);

                    checkBox1.Checked = tmp.HighLowOn;
                    checkBoxDynamic.Checked = tmp.DynamicOn;
                    customTrackBar1.RightVal = tmp.DynamicThreshold;
                    customTrackBar1.LeftVal = tmp.TriggerThreshold;

                    // The controls hold newly built objects rather than the template's fields, so
                    // edits reach the template only through these Changed handlers. They are
                    // attached in the template branch only.
                    asRbox1.Changed += AsRbox1_Changed;
                    abox1.Changed += Abox1_Changed;
                    peakSmoothingControl1.Changed += PeakSmoothingControl1_Changed;
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }

            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
        }

        /// <summary>
        /// Writes the smoothing control's input coefficients back into the selected template. It
        /// acts only when the selection is a TemplateDASC.
        /// </summary>
        private void PeakSmoothingControl1_Changed(object sender)
        {
            if (getSelectedSource() != null && getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
            {
                DuckerLibrary.TemplateDASC tmp = getSelectedSource() as DuckerLibrary.TemplateDASC;

                tmp.InputCoefficients = peakSmoothingControl1.GetInputCoefficients();
            }
        }

        /// <summary>
        /// Flattens the peak editor's PeakFunction back into the template's Peak_ fields, the
        /// reverse of the mapping in LoadSettings.
        /// </summary>
        private void Abox1_Changed(object sender)
        {
            if (getSelectedSource() != null && getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
            {
                DuckerLibrary.TemplateDASC tmp = getSelectedSource() as DuckerLibrary.TemplateDASC;

                DuckerLibrary.PeakFunction pf = abox1.Function;

                tmp.Peak_LimitControl = pf.LimitControl;
                tmp.Peak_ReleaseFormula = (int)pf.ReleaseFormula;
                tmp.Peak_ReleasePower = pf.ReleasePower;
                tmp.Peak_ReleasePower2 = pf.ReleasePower2;
            }
        }

        /// <summary>
        /// Flattens the duck editor's DuckFunction back into the template's DF_ fields. DuckPercent
        /// maps to DF_DuckLevel and Length maps to DF_TotalLength, as in LoadSettings.
        /// </summary>
        private void AsRbox1_Changed(object sender)
        {
            if (getSelectedSource() != null && getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
            {
                DuckerLibrary.TemplateDASC tmp = getSelectedSource() as DuckerLibrary.TemplateDASC;

                DuckerLibrary.DuckFunction df = asRbox1.Function;

                tmp.DF_AttackFormula = (int)df.AttackFormula;
                tmp.DF_AttackLength = df.AttackLength;
                tmp.DF_AttackPower = df.AttackPower;
                tmp.DF_DuckLevel = df.DuckPercent;
                tmp.DF_TotalLength = df.Length;
                tmp.DF_LimitControl = df.LimitControl;
                tmp.DF_ReleaseFormula = (int)df.ReleaseFormula;
                tmp.DF_ReleaseLength = df.ReleaseLength;
                tmp.DF_ReleasePower = df.ReleasePower;
                tmp.DF_ReleasePower2 = df.ReleasePower2;
                tmp.DF_SustainLength = df.SustainLength;
            }
        }

        /// <summary>
        /// Snapshot of PreviousSelection's settings as they were before this dialog changed them.
        /// It is written back on a source switch or a cancel.
        /// </summary>
        DuckerLibrary.TemplateDASC template;
        /// <summary>
        /// The source the current snapshot belongs to. It is kept separately because by the time
        /// SelectedIndexChanged runs, getSelectedSource already returns the new item.
        /// </summary>
        object PreviousSelection;

        /// <summary>
        /// Records the current source and snapshots its settings. DuckerASC and Microphone produce
        /// their own snapshot. A TemplateDASC is snapshotted by constructing a new TemplateDASC
        /// from it, because the handlers edit the selected template in place.
        /// </summary>
        void SetTemplate()
        {
            PreviousSelection = getSelectedSource();

            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    template = (getSelectedSource() as DuckerLibrary.DuckerASC).GetTemplate();
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    template = (getSelectedSource() as DuckerLibrary.Microphone).GetTemplate();
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    template = new DuckerLibrary.TemplateDASC(getSelectedSource() as DuckerLibrary.TemplateDASC);
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }
        }

        /// <summary>
        /// Sets both radio buttons explicitly so that the matching CheckedChanged handler runs.
        /// That handler shows or hides the advanced controls, resizes the form and writes
        /// DefaultTrigger back.
        /// </summary>
        private void NewTrigger_Load(object sender, EventArgs e)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    radioButton1.Checked = (getSelectedSource() as DuckerLibrary.DuckerASC).DefaultTrigger;
                    radioButton2.Checked = !(getSelectedSource() as DuckerLibrary.DuckerASC).DefaultTrigger;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    radioButton1.Checked = (getSelectedSource() as DuckerLibrary.Microphone).DefaultTrigger;
                    radioButton2.Checked = !(getSelectedSource() as DuckerLibrary.Microphone).DefaultTrigger;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    radioButton1.Checked = (getSelectedSource() as DuckerLibrary.TemplateDASC).DefaultTrigger;
                    radioButton2.Checked = !(getSelectedSource() as DuckerLibrary.TemplateDASC).DefaultTrigger;
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }

            abox1.Location = new Point(3, 3);
            // The designer makes every tab page 477 pixels wide. At location (3, 3), the width
            // minus 6 gives 471 pixels, leaving a 3-pixel margin on each side.
            abox1.Width = tabControl1.TabPages[0].Width - 6;
            abox1.Height = asRbox1.Height;

            asRbox1.Location = new Point(3, 3);
            asRbox1.Width = tabControl1.TabPages[1].Width - 6;
        }

        /// <summary>
        /// Setting DialogResult to OK before hiding is what makes FormClosing keep the edits
        /// instead of restoring the snapshot.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Hide();
        }

        /// <summary>
        /// Returns the combo box's current item: a DuckerASC, a Microphone, or the source of an
        /// edited trigger, or null when the list is empty.
        /// </summary>
        public object getSelectedSource()
        {
            return (comboBox1.SelectedItem);
        }

        /// <summary>
        /// Runs every 10 ms to redraw the peak bar from the selected source's level and changing
        /// threshold.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    // Clamps the live peak into the bar's 0 to 1 range. For example, 1.3 is drawn
                    // as 1 and -0.2 as 0.
                    float peak = Math.Max(Math.Min((getSelectedSource() as DuckerLibrary.DuckerASC).Peak, 1.0f), 0.0f);
                    peakBar1.Redraw(peak, (getSelectedSource() as DuckerLibrary.DuckerASC).ChangingThreshold);
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    float peak = Math.Max(Math.Min((getSelectedSource() as DuckerLibrary.Microphone).Peak, 1.0f), 0.0f);
                    peakBar1.Redraw(peak, (getSelectedSource() as DuckerLibrary.Microphone).ChangingThreshold);
                }else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    // A template has no live signal, so the bar shows zero level against the
                    // stored trigger threshold.
                    float peak = 0;

                    peakBar1.Redraw(peak, (getSelectedSource() as DuckerLibrary.TemplateDASC).TriggerThreshold);
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }
        }

        /// <summary>
        /// Converts the 0 to 1000 track-bar value back to a 0 to 1 threshold, so 250 becomes 0.25.
        /// LoadSettings and the selection handler set Value from code, and that also fires this
        /// handler whenever the value changes. The threshold is then written back at 1/1000
        /// resolution, so 0.2567 ends up as 0.256.
        /// </summary>
        private void noFocusTrackBar1_ValueChanged(object sender, EventArgs e)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).TriggerThreshold = (float)noFocusTrackBar1.Value / (float)noFocusTrackBar1.Maximum;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).TriggerThreshold = (float)noFocusTrackBar1.Value / (float)noFocusTrackBar1.Maximum;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).TriggerThreshold = (float)noFocusTrackBar1.Value / (float)noFocusTrackBar1.Maximum;
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }
        }

        /// <summary>
        /// Writes the snapshot back into the source being left, discarding its unconfirmed edits,
        /// then loads the new source into the controls and snapshots it. The list constructors fill
        /// the list only with microphones and DuckerASC objects, so only those two types are
        /// handled. PreviousSelection must not be null here, and SetTemplate in the constructors
        /// sets it before the user can change the selection.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Set previous source template.
            if (PreviousSelection.GetType() == typeof(DuckerLibrary.DuckerASC))
                (PreviousSelection as DuckerLibrary.DuckerASC).LoadSettings(template);
            else if (PreviousSelection.GetType() == typeof(DuckerLibrary.Microphone))
                (PreviousSelection as DuckerLibrary.Microphone).LoadSettings(template);

            //Change current controls appearance
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    DuckerLibrary.DuckerASC duckerASC = getSelectedSource() as DuckerLibrary.DuckerASC;

                    LoadIdentifier(duckerASC.SelectedIdentifiers);

                    noFocusTrackBar1.Value = (int)(duckerASC.TriggerThreshold * noFocusTrackBar1.Maximum);
                    customTrackBar1.RightVal = duckerASC.DynamicThreshold;
                    customTrackBar1.LeftVal = duckerASC.TriggerThreshold;
                    checkBoxDynamic.Checked = duckerASC.DynamicOn;
                    checkBox1.Checked = duckerASC.HighLowOn;
                    asRbox1.Function = duckerASC.Function;
                    abox1.Function = duckerASC.PeakFunction;
                    peakSmoothingControl1.SetFilter(duckerASC.Filter);
                    radioButton1.Checked = duckerASC.DefaultTrigger;
                    radioButton2.Checked = !duckerASC.DefaultTrigger;
                    // The snapshot is replaced only after the previous source has been restored
                    // from the old one.
                    template = duckerASC.GetTemplate();
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    DuckerLibrary.Microphone mic = getSelectedSource() as DuckerLibrary.Microphone;

                    LoadIdentifier(null);

                    noFocusTrackBar1.Value = (int)(mic.TriggerThreshold * noFocusTrackBar1.Maximum);
                    customTrackBar1.RightVal = mic.DynamicThreshold;
                    customTrackBar1.LeftVal = mic.TriggerThreshold;
                    checkBoxDynamic.Checked = mic.DynamicOn;
                    checkBox1.Checked = mic.HighLowOn;
                    asRbox1.Function = mic.Function;
                    abox1.Function = mic.PeakFunction;
                    peakSmoothingControl1.SetFilter(mic.Filter);
                    radioButton1.Checked = mic.DefaultTrigger;
                    radioButton2.Checked = !mic.DefaultTrigger;
                    template = mic.GetTemplate();
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }

            PreviousSelection = getSelectedSource();
        }

        /// <summary>
        /// Default mode: hides the tabs and both threshold options, and shows a single track-bar
        /// handle. The handler reacts only to becoming checked, so the event raised when the button
        /// is unchecked changes nothing.
        /// </summary>
        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton1.Checked)
            {
                radioButton2.Checked = false;
                tabControl1.Visible = false;
                checkBoxDynamic.Visible = false;
                checkBox1.Visible = false;
                customTrackBar1.TwoButtons = false;
                // Shrinks the form to just below the radio buttons. They sit at y 83 with height
                // 17, so the form height becomes 150. The Resize handler then moves the Confirm
                // button to the new bottom edge.
                this.Height = radioButton1.Bottom + 50;
                if (getSelectedSource() != null)
                {
                    if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                    {
                        (getSelectedSource() as DuckerLibrary.DuckerASC).DefaultTrigger = true;
                    }
                    else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                    {
                        (getSelectedSource() as DuckerLibrary.Microphone).DefaultTrigger = true;
                    }
                    else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                    {
                        (getSelectedSource() as DuckerLibrary.TemplateDASC).DefaultTrigger = true;
                    }
                    else
                        Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
        }

        /// <summary>
        /// Advanced mode: shows the tabs and threshold options, and marks the source as not using
        /// the default trigger.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton2.Checked)
            {
                radioButton1.Checked = false;
                tabControl1.Visible = true;
                checkBoxDynamic.Visible = true;
                checkBox1.Visible = true;
                // Grows the form to fit the tab control below the radio buttons. The tab control
                // ends at 106 + 273 = 379, so the height becomes 379 + 23 + 55 = 457 with the
                // 23-pixel button.
                this.Height = tabControl1.Bottom + button1.Height + 55;

                if (getSelectedSource() != null)
                {
                    if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                    {
                        DuckerLibrary.DuckerASC temp = (getSelectedSource() as DuckerLibrary.DuckerASC);
                        temp.DefaultTrigger = false;
                        // A second handle is shown only when the dynamic or the separate release
                        // threshold is on.
                        customTrackBar1.TwoButtons = temp.DynamicOn || temp.HighLowOn;
                    }
                    else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                    {
                        DuckerLibrary.Microphone temp = getSelectedSource() as DuckerLibrary.Microphone;
                        temp.DefaultTrigger = false;
                        customTrackBar1.TwoButtons = temp.DynamicOn || temp.HighLowOn;
                    }
                    else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                    {
                        DuckerLibrary.TemplateDASC temp = getSelectedSource() as DuckerLibrary.TemplateDASC;
                        temp.DefaultTrigger = false;
                        customTrackBar1.TwoButtons = temp.DynamicOn || temp.HighLowOn;
                    }
                    else
                        Logger.Log.AddEntry("NewTrigger: Source type error.");
                }
            }
        }

        /// <summary>
        /// Unless Confirm was pressed, restores the last selected source from its snapshot. A
        /// TemplateDASC is restored by copying every public property from the snapshot onto the
        /// same object, so other holders of that object also see the old values. The timer is
        /// stopped and disposed so that no further redraws run against the closing form.
        /// </summary>
        private void NewTrigger_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK && PreviousSelection != null) {
                if (PreviousSelection.GetType() == typeof(DuckerLibrary.DuckerASC))
                    (PreviousSelection as DuckerLibrary.DuckerASC).LoadSettings(template);
                else if (PreviousSelection.GetType() == typeof(DuckerLibrary.Microphone))
                    (PreviousSelection as DuckerLibrary.Microphone).LoadSettings(template);
                else if (PreviousSelection.GetType() == typeof(DuckerLibrary.TemplateDASC))
                    foreach (var prop in typeof(DuckerLibrary.TemplateDASC).GetProperties())
                        prop.SetValue(PreviousSelection, prop.GetValue(template));
            }
            timer1.Stop();
            timer1.Dispose();
        }

        /// <summary>
        /// Keeps the Confirm button 8 pixels above the client area's bottom edge. For example, a
        /// client height of 431 gives y = 431 - 23 - 8 = 400.
        /// </summary>
        private void NewTrigger_Resize(object sender, EventArgs e)
        {
            button1.Location = new Point(button1.Location.X, ClientSize.Height - button1.Height - 8);
        }

        /// <summary>
        /// The left handle of the custom track bar sets the trigger threshold of the selected
        /// source.
        /// </summary>
        private void customTrackBar1_LeftChanged(float f)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).TriggerThreshold = f;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).TriggerThreshold = f;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).TriggerThreshold = f;
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }
        }

        /// <summary>
        /// The right handle, shown only in two-button mode, sets the dynamic threshold of the
        /// selected source.
        /// </summary>
        private void customTrackBar1_RightChanged(float f)
        {
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).DynamicThreshold = f;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).DynamicThreshold = f;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).DynamicThreshold = f;
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }
        }

        /// <summary>
        /// Dynamic mode and the separate release threshold exclude each other. Checking this box
        /// unchecks the other, whose own handler then writes its false flag into the source. Two
        /// handles are shown only in advanced mode with one of the options on.
        /// </summary>
        private void checkBoxDynamic_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxDynamic.Checked)
                checkBox1.Checked = false;
            customTrackBar1.TwoButtons = (checkBoxDynamic.Checked || checkBox1.Checked) && radioButton2.Checked;
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).DynamicOn = checkBoxDynamic.Checked;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).DynamicOn = checkBoxDynamic.Checked;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).DynamicOn = checkBoxDynamic.Checked;
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }
        }

        /// <summary>
        /// The mirror image of checkBoxDynamic_CheckedChanged: checking this box clears dynamic
        /// mode and stores HighLowOn in the selected source.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
                checkBoxDynamic.Checked = false;
            customTrackBar1.TwoButtons = (checkBoxDynamic.Checked || checkBox1.Checked) && radioButton2.Checked;
            if (getSelectedSource() != null)
            {
                if (getSelectedSource().GetType() == typeof(DuckerLibrary.DuckerASC))
                {
                    (getSelectedSource() as DuckerLibrary.DuckerASC).HighLowOn = checkBox1.Checked;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.Microphone))
                {
                    (getSelectedSource() as DuckerLibrary.Microphone).HighLowOn = checkBox1.Checked;
                }
                else if (getSelectedSource().GetType() == typeof(DuckerLibrary.TemplateDASC))
                {
                    (getSelectedSource() as DuckerLibrary.TemplateDASC).HighLowOn = checkBox1.Checked;
                }
                else
                    Logger.Log.AddEntry("NewTrigger: Source type error.");
            }
        }

        private void NewTrigger_Shown(object sender, EventArgs e)
        {

        }
    }
}
