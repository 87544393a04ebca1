/*
 * Edits a Settings object through a template editor, a panel of hotkey editors and three check
 * boxes. The constructor fills these from the settings. Nothing is written back until the form
 * closes with OK; then FormClosing removes marked templates, rebuilds both hotkey lists from the
 * editors and copies the other values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DuckerLibrary;
using Newtonsoft.Json;
using UserControls;

namespace SelviTec
{
    /// <summary>
    /// The settings dialog: templates, hotkeys and the options that the ducker reads. OK applies, Cancel leaves the settings as they were.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// This is the same Settings instance the caller passed; MainForm reads it after OK.
        /// </summary>
        private Settings _set;
        private TemplateSettings templateSettings1 = new TemplateSettings();
        private FlowLayoutPanel panelHotkeys = new FlowLayoutPanel();
        private CheckBox checkBoxDuckAll = new CheckBox();
        private CheckBox checkBoxUpdateNames = new CheckBox();
        private CheckBox checkBoxControllerSupport = new CheckBox();

        public SettingsForm(Settings set)
        {
            _set = set;
            InitializeComponent();
            templateSettings1.SetDictionary(set.TemplateDictionary);
            templateSettings1.DefaultTemplateName = set.DefaultTemplate;
            // the dialog edits copies, so that Cancel keeps the hotkeys as they were
            foreach (ControllerHotkey ch in Copy(set.ControllerHotkeys))
                AddHotkey(ch, null);
            foreach (MouseKeyboardHotkey mk in Copy(set.MouseKeyboardHotkeys))
                AddHotkey(new ControllerHotkey(), mk);
            checkBoxDuckAll.Checked = set.DuckAll;
            checkBoxUpdateNames.Checked = set.UpdateNames;
            checkBoxControllerSupport.Checked = set.ControllerSupport;
        }

        private void InitializeComponent()
        {
            this.Text = "Settings";
            this.ClientSize = new Size(840, 420);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            templateSettings1.Location = new Point(8, 8);
            templateSettings1.Size = new Size(400, 300);
            panelHotkeys.Location = new Point(416, 8);
            panelHotkeys.Size = new Size(416, 340);
            panelHotkeys.FlowDirection = FlowDirection.TopDown;
            panelHotkeys.WrapContents = false;
            panelHotkeys.AutoScroll = true;
            panelHotkeys.BorderStyle = BorderStyle.FixedSingle;
            AddCheckBox(checkBoxDuckAll, "Duck all other sessions", 316);
            AddCheckBox(checkBoxUpdateNames, "Session names follow window titles", 340);
            AddCheckBox(checkBoxControllerSupport, "Controller support", 364);
            this.Controls.AddRange(new Control[] { templateSettings1, panelHotkeys });
            System.Windows.Forms.Button buttonAdd = AddButton("Add hotkey", new Point(416, 356), DialogResult.None);
            buttonAdd.Click += (s, e) => AddHotkey(new ControllerHotkey(), null);
            this.AcceptButton = AddButton("OK", new Point(676, 388), DialogResult.OK);
            this.CancelButton = AddButton("Cancel", new Point(757, 388), DialogResult.Cancel);
            this.FormClosing += SettingsForm_FormClosing;
        }

        private void AddCheckBox(CheckBox box, string text, int y)
        {
            box.Text = text;
            box.Location = new Point(8, y);
            box.Size = new Size(400, 22);
            this.Controls.Add(box);
        }

        /// <summary>
        /// AcceptButton and CancelButton take the returned buttons, whose DialogResult closes the
        /// modal dialog. The Add hotkey button has None, so the dialog stays open.
        /// </summary>
        private System.Windows.Forms.Button AddButton(string text, Point location, DialogResult result)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button();
            button.Text = text;
            button.Location = location;
            button.Size = new Size(75, 24);
            button.DialogResult = result;
            this.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// A Json.NET round trip, so the returned list shares no objects with the input.
        /// </summary>
        private static List<T> Copy<T>(List<T> list)
        {
            return JsonConvert.DeserializeObject<List<T>>(JsonConvert.SerializeObject(list));
        }

        /// <summary>
        /// One editor per hotkey: a controller hotkey, or a keyboard or mouse hotkey beside an unused controller one
        /// </summary>
        private void AddHotkey(ControllerHotkey ch, MouseKeyboardHotkey mk)
        {
            ControllerHotkeyControl control = new ControllerHotkeyControl();
            control.Width = 390;
            control.SetSettings(_set);
            control.SetHotkey(ch);
            if (mk != null)
                control.SetHotkey(mk);
            // Removing the editor from the panel leaves its hotkey out when OK rebuilds the lists.
            control.CloseButtonClicked += sender => panelHotkeys.Controls.Remove(sender as Control);
            panelHotkeys.Controls.Add(control);
        }

        private void SettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Any close other than OK, including the title-bar close button, leaves _set
            // untouched.
            if (DialogResult != DialogResult.OK)
                return;
            // Templates marked in the editor are removed before the default name is stored.
            foreach (string name in templateSettings1.ToRemove())
                _set.RemoveTemplate(name);
            _set.DefaultTemplate = templateSettings1.DefaultTemplateName;
            _set.ControllerHotkeys = new List<ControllerHotkey>();
            _set.MouseKeyboardHotkeys = new List<MouseKeyboardHotkey>();
            // Both lists are rebuilt in panel order. An editor whose controller hotkey is Active
            // adds that; otherwise its keyboard or mouse hotkey is kept.
            foreach (ControllerHotkeyControl control in panelHotkeys.Controls)
            {
                if (control.GetControllerHotkey().Active)
                    _set.ControllerHotkeys.Add(control.GetControllerHotkey());
                else
                    _set.MouseKeyboardHotkeys.Add(control.GetMouseKeyboardHotkey());
            }
            _set.DuckAll = checkBoxDuckAll.Checked;
            _set.UpdateNames = checkBoxUpdateNames.Checked;
            _set.ControllerSupport = checkBoxControllerSupport.Checked;
        }
    }
}
