/*
 * Hosts the ducking engine and mirrors it in the UI. The constructor loads settings, lists the
 * current template and the sources already found, then subscribes to engine events and starts the
 * engine. UI changes caused by those events go through InvokeAction. Closing takes two passes: the
 * first close is cancelled and stops the engine, and its ThreadStopped event restores volumes,
 * saves settings and closes for real.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DuckerLibrary;
using UserControls;

namespace SelviTec
{
    /// <summary>
    /// The main window: creates the Ducker, lists its triggers and targets, and holds the template selector and the log.
    /// </summary>
    public class MainForm : Form
    {
        private Ducker _ducker = new Ducker();
        /// <summary>
        /// Stays false until the engine thread has stopped; while it is false, MainForm_FormClosing
        /// cancels every close.
        /// </summary>
        private bool _closing = false;

        private OnOffButton onOffButton1 = new OnOffButton();
        private ComboBox comboBoxTemplates = new ComboBox();
        private TriggerList triggerList1 = new TriggerList();
        private TargetList targetList1 = new TargetList();
        private ListBox listBoxLog = new ListBox();
        /// <summary>
        /// This is a Windows Forms timer, so its Tick runs on the UI thread and can touch the lists
        /// directly.
        /// </summary>
        private Timer timer1 = new Timer();

        public MainForm()
        {
            InitializeComponent();
            // Settings and the log live in the roaming application-data folder. The log path is
            // set only after Initialize, because it reads Settings.LogPath.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ducker");
            _ducker.SetFilePath(folder, "settings.json");
            _ducker.Initialize();
            Directory.CreateDirectory(folder);
            Logger.Log.Path = Path.Combine(folder, _ducker.Settings.LogPath);
            ShowTemplate();
            _ducker.InitializePhase2();

            // Handlers are attached before Start so that sources reported after starting are
            // listed. Sessions and microphones both go through AddSource.
            _ducker.NewSession += source => AddSource(source, source.Trigger, source.Target);
            _ducker.NewMicrophone += source => AddSource(source, source.Trigger, source.Target);
            _ducker.TemplateLoaded += name => InvokeAction(ShowTemplate);
            _ducker.DuckingChanged += state => InvokeAction(() => onOffButton1.IsOn = state);
            _ducker.ThreadStopped += Ducker_ThreadStopped;
            _ducker.Start();
        }

        /// <summary>
        /// The log list is filled with the existing entries before NewEntry is subscribed. Buttons
        /// are made by AddButton at fixed points.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = "Ducker";
            this.ClientSize = new Size(700, 560);
            onOffButton1.Location = new Point(8, 8);
            onOffButton1.Size = new Size(24, 24);
            onOffButton1.MouseClick += (s, e) => _ducker.Ducking = onOffButton1.IsOn;
            comboBoxTemplates.Location = new Point(40, 9);
            comboBoxTemplates.Size = new Size(200, 21);
            comboBoxTemplates.SelectionChangeCommitted += (s, e) => _ducker.LoadSettings(comboBoxTemplates.SelectedItem as string);
            AddButton("Save template", new Point(246, 8), buttonSave_Click);
            AddButton("Settings", new Point(352, 8), buttonSettings_Click);
            AddButton("Check for updates", new Point(458, 8), buttonUpdate_Click);
            AddButton("Add trigger", new Point(8, 40), buttonAddTrigger_Click);
            AddButton("Add target", new Point(352, 40), buttonAddTarget_Click);
            triggerList1.Location = new Point(8, 70);
            triggerList1.Size = new Size(340, 330);
            targetList1.Location = new Point(352, 70);
            targetList1.Size = new Size(340, 330);
            listBoxLog.Location = new Point(8, 406);
            listBoxLog.Size = new Size(684, 146);
            listBoxLog.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            listBoxLog.HorizontalScrollbar = true;
            listBoxLog.DisplayMember = "DisplayMember";
            listBoxLog.Items.AddRange(Logger.Log.GetEntries().ToArray());
            Logger.Log.NewEntry += Log_NewEntry;
            this.Controls.AddRange(new Control[] { onOffButton1, comboBoxTemplates, triggerList1, targetList1, listBoxLog });
            timer1.Interval = 30;
            timer1.Tick += (s, e) => { triggerList1.setPeaks(); targetList1.setVolumes(); };
            timer1.Start();
            this.FormClosing += MainForm_FormClosing;
        }

        /// <summary>
        /// Items.Add returns the new index, and making it TopIndex scrolls the log to the newest
        /// entry.
        /// </summary>
        private void Log_NewEntry(Logger.LogEntry le)
        {
            InvokeAction(() => listBoxLog.TopIndex = listBoxLog.Items.Add(le));
        }

        private void AddButton(string text, Point location, EventHandler click)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button();
            button.Text = text;
            button.Location = location;
            button.MinimumSize = new Size(100, 24);
            button.AutoSize = true;
            button.Click += click;
            this.Controls.Add(button);
        }

        /// <summary>
        /// Lists the loaded template: each entry waits greyed in its list until its source is found.
        /// </summary>
        private void ShowTemplate()
        {
            triggerList1.Clear();
            targetList1.Clear();
            // Template entries are listed first as placeholders. Then the microphones and sessions
            // already found are listed, and AddTrigger and AddTarget bind them to their template
            // entries.
            foreach (TemplateDASC template in _ducker.RealCurrentTemplate())
            {
                if (template.Trigger)
                    AddTrigger(new Trigger(template));
                if (template.Target)
                    AddTarget(new Target(template));
            }
            foreach (Microphone mic in _ducker.Mics)
                AddSource(mic, mic.Trigger, mic.Target);
            foreach (DuckerASC asc in _ducker.AudioSessions)
                AddSource(asc, asc.Trigger, asc.Target);
            ListTemplates();
            comboBoxTemplates.Text = _ducker.Settings.CurrentTemplateName;
        }

        private void ListTemplates()
        {
            comboBoxTemplates.Items.Clear();
            comboBoxTemplates.Items.AddRange(_ducker.Settings.TemplateDictionary.Keys.ToArray());
        }

        /// <summary>
        /// Any source that is not a Microphone is cast to DuckerASC, so callers pass only those two
        /// types. The lists are changed on the UI thread.
        /// </summary>
        private void AddSource(object source, bool trigger, bool target)
        {
            InvokeAction(() =>
            {
                if (trigger)
                    AddTrigger(source is Microphone ? new Trigger((Microphone)source) : new Trigger((DuckerASC)source));
                if (target)
                    AddTarget(source is Microphone ? new Target((Microphone)source) : new Target((DuckerASC)source));
            });
        }

        private void AddTrigger(Trigger trigger)
        {
            // A live source gets the current template's entry for its ID, so edits and saves share
            // one object. Only triggers offer a settings dialog.
            if (!trigger.IsTemplate)
                trigger.SetRealTemplate(RealTemplate(trigger.Source));
            trigger.SettingsClicked += Trigger_SettingsClicked;
            triggerList1.addTrigger(trigger);
        }

        private void AddTarget(Target target)
        {
            if (!target.IsTemplate)
                target.SetRealTemplate(RealTemplate(target.Source));
            targetList1.addTarget(target);
        }

        /// <summary>
        /// The entry of the current template that stands for a source, added when it has none
        /// </summary>
        private TemplateDASC RealTemplate(object source)
        {
            // If no entry exists yet, the source's own template is added, so the next lookup with
            // the same TemplateID returns that object.
            TemplateDASC template = SourceTemplate(source);
            TemplateDASC real = _ducker.GetRealCurrentTemplate(template.TemplateID);
            if (real == null)
            {
                real = template;
                _ducker.AddRealCurrentTemplate(real);
            }
            return real;
        }

        private static TemplateDASC SourceTemplate(object source)
        {
            if (source is Microphone)
                return (source as Microphone).GetTemplate();
            if (source is DuckerASC)
                return (source as DuckerASC).GetTemplate();
            // Returns null for any other type and for null.
            return source as TemplateDASC;
        }

        private void Trigger_SettingsClicked(object sender)
        {
            Trigger trigger = sender as Trigger;
            using (NewTrigger dialog = new NewTrigger(trigger))
            {
                // Only a live trigger takes settings back from its source's template; a template
                // placeholder is skipped.
                if (dialog.ShowDialog(this) == DialogResult.OK && !trigger.IsTemplate)
                    trigger.SetFunctionsAndFilter(SourceTemplate(trigger.Source));
            }
        }

        private void buttonAddTrigger_Click(object sender, EventArgs e)
        {
            using (NewTrigger dialog = new NewTrigger(_ducker.AudioSessions, _ducker.Mics))
            {
                // An OK with no selection adds nothing. The chosen source is listed as a trigger
                // only, just as buttonAddTarget_Click lists its choice as a target only.
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.getSelectedSource() != null)
                    AddSource(dialog.getSelectedSource(), true, false);
            }
        }

        private void buttonAddTarget_Click(object sender, EventArgs e)
        {
            using (NewTarget dialog = new NewTarget(_ducker.AudioSessions, _ducker.Mics))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK && dialog.GetSelected() != null)
                    AddSource(dialog.GetSelected(), false, true);
            }
        }

        /// <summary>
        /// Stores the listed triggers and targets under the typed name
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            string name = comboBoxTemplates.Text;
            if (string.IsNullOrWhiteSpace(name))
                return;
            // Entries are keyed by Identifier, so a source that is both trigger and target is
            // stored once, and the trigger's entry wins. Example: triggers A and targets A and B
            // give two entries.
            Dictionary<string, TemplateDASC> entries = new Dictionary<string, TemplateDASC>();
            foreach (Trigger trigger in triggerList1._controlList)
                entries[trigger.Identifier] = SourceTemplate(trigger.Source);
            foreach (Target target in targetList1._controlList)
            {
                if (!entries.ContainsKey(target.Identifier))
                    entries[target.Identifier] = target.Source != null ? SourceTemplate(target.Source) : _ducker.GetRealCurrentTemplate(target.Identifier);
            }
            List<TemplateDASC> templates = entries.Values.Where(a => a != null).Select(a => new TemplateDASC(a)).ToList();
            if (_ducker.Settings.TemplateDictionary.ContainsKey(name))
                _ducker.ReplaceTemplate(name, templates);
            else if (!_ducker.Settings.AddTemplate(name, templates))
            {
                name = _ducker.Settings.TemplateName(templates);
                Logger.Log.AddEntry("Template already saved as " + name);
            }
            _ducker.Settings.CurrentTemplateName = name;
            ListTemplates();
            comboBoxTemplates.Text = name;
        }

        private void buttonSettings_Click(object sender, EventArgs e)
        {
            using (SettingsForm dialog = new SettingsForm(_ducker.Settings))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The dialog writes straight into Settings. Controller support is applied
                    // again, and the combo box is rebuilt because templates may have been removed.
                    _ducker.SetControllerSupport(_ducker.Settings.ControllerSupport);
                    ListTemplates();
                }
            }
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            string reason;
            // On success this Close runs the two-pass shutdown below; otherwise the reason is
            // shown.
            if (Updater.UpdateNow(Application.ExecutablePath, Application.ProductVersion, out reason))
                Close();
            else
                MessageBox.Show(this, reason, "Check for updates");
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_closing)
            {
                // Stop leads to ThreadStopped, which sets _closing and closes again.
                e.Cancel = true;
                _ducker.Stop();
            }
        }

        private void Ducker_ThreadStopped()
        {
            // Volumes are restored and settings saved before the final Close. The log handler is
            // removed so no entry is added to a closed form.
            _ducker.ReturnVolumes();
            _ducker.UnRegister();
            _ducker.SaveSettings();
            Logger.Log.NewEntry -= Log_NewEntry;
            _closing = true;
            timer1.Stop();
            Close();
        }

        private void InvokeAction(Action a)
        {
            // BeginInvoke queues the action on the UI thread without waiting; on the UI thread the
            // action runs at once.
            if (this.InvokeRequired)
                this.BeginInvoke(a);
            else
                a();
        }
    }
}
