/*
 * Lets the user pick a default template name and delete entries from a dictionary that maps
 * template names to TemplateDASC lists. The dictionary comes in through the two-argument
 * constructor or SetDictionary; both fill the combo box with its keys and the list box with its
 * key/value pairs, shown by Key. Deleting never changes the dictionary itself: the key is queued
 * in _RemoveList and dropped from both controls, and the caller collects queued keys through
 * ToRemove. The chosen default lives in defaultTemplateName and follows the combo box selection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using DuckerLibrary;

namespace UserControls
{
    /// <summary>
    /// A UI control for editing the template volume duck definitions
    /// </summary>
    public class TemplateSettings : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxDefaultTemplate;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button buttonDelete;

        /// <summary>
        /// Initializes a new instance of TemplateSettings
        /// </summary>
        public TemplateSettings()
        {
            InitializeComponent();
        }

        public TemplateSettings(string name, Dictionary<string, List<TemplateDASC>> TemplateDictionary)
        {
            InitializeComponent();
            _TemplateDictionary = TemplateDictionary;

            defaultTemplateName = name;

            foreach (KeyValuePair<string, List<TemplateDASC>> d in _TemplateDictionary)
            {
                comboBoxDefaultTemplate.Items.Add(d.Key);
                listBox1.Items.Add(d);
            }
            listBox1.DisplayMember = "Key";

            // The default is selected only when the name is a key of the dictionary; otherwise the
            // field keeps the name while the combo box shows no selection.
            if (_TemplateDictionary.ContainsKey(defaultTemplateName))
            {
                comboBoxDefaultTemplate.SelectedItem = defaultTemplateName;
            }
        }

        private string defaultTemplateName = "";

        /// <summary>
        /// The name of the default template
        /// </summary>
        public string DefaultTemplateName
        {
            get => defaultTemplateName;
            // Setting SelectedItem can raise SelectedIndexChanged, which also writes
            // defaultTemplateName; the assignment after it makes the given value the final one.
            set
            {
                comboBoxDefaultTemplate.SelectedItem = value;
                defaultTemplateName = value;
            }
        }
        Dictionary<string, List<TemplateDASC>> _TemplateDictionary = new Dictionary<string, List<TemplateDASC>>();
        List<string> _RemoveList = new List<string>();

        /// <summary>
        /// Returns a copy of the queued keys and empties the queue, so each deleted key is reported
        /// by one call only.
        /// </summary>
        public List<string> ToRemove()
        {
            List<string> Remove = new List<string>(_RemoveList);
            _RemoveList.Clear();
            return Remove;
        }


        public void SetDictionary(Dictionary<string, List<TemplateDASC>> _dic)
        {
            _TemplateDictionary = _dic;
            // The empty first entry lets the user choose no default, which the constructor does
            // not offer; items are appended to whatever the controls already hold.
            comboBoxDefaultTemplate.Items.Add("");
            foreach (KeyValuePair<string, List<TemplateDASC>> d in _TemplateDictionary)
            {
                comboBoxDefaultTemplate.Items.Add(d.Key);
                listBox1.Items.Add(d);
            }
            listBox1.DisplayMember = "Key";
        }

        private void OnLoadSettings_Load(object sender, EventArgs e)
        {
        }

        private void comboBoxDefaultTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A cleared selection yields an empty name rather than null.
            defaultTemplateName = comboBoxDefaultTemplate.SelectedItem?.ToString() ?? "";
        }

        private void TemplateSettings_Resize(object sender, EventArgs e)
        {
            // Pins the button 3 pixels from the bottom-right corner and stretches the list above
            // it; at a 430 by 329 client area the button sits at (352, 303) and the list becomes
            // 424 by 251.
            buttonDelete.Location = new System.Drawing.Point(this.ClientSize.Width - buttonDelete.Width - 3, this.ClientSize.Height - buttonDelete.Height - 3);
            listBox1.Size = new System.Drawing.Size(this.ClientSize.Width - 6, this.ClientSize.Height - listBox1.Location.Y - buttonDelete.Height - 3);
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem != null)
            {
                KeyValuePair<string, List<TemplateDASC>> item = (KeyValuePair<string, List<TemplateDASC>>)listBox1.SelectedItem;
                // The removed key is queued before the list entry goes, so ToRemove still reports
                // it.
                if (listBox1.Items.Contains(item))
                {
                    _RemoveList.Add(item.Key);
                    listBox1.Items.Remove(item);
                }

                // If the deleted key was the default, the default is reset to an empty name once
                // its combo entry is gone; otherwise only the combo entry is removed.
                if (this.DefaultTemplateName == item.Key)
                {
                    comboBoxDefaultTemplate.Items.Remove(DefaultTemplateName);
                    this.DefaultTemplateName = "";
                }
                else
                {
                    comboBoxDefaultTemplate.Items.Remove(item.Key);
                }
            }
        }

        private void TemplateSettings_KeyUp(object sender, KeyEventArgs e)
        {
            Logger.Log.AddEntry("Key pressed");
            if (e.KeyCode == Keys.Delete)
            {
                // The click handler ignores its arguments, so pressing Delete on the list or the
                // control reuses it with nulls.
                buttonDelete_Click(null, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxDefaultTemplate = new System.Windows.Forms.ComboBox();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Padding = new System.Windows.Forms.Padding(3);
            this.label1.Size = new System.Drawing.Size(90, 19);
            this.label1.TabIndex = 1;
            this.label1.Text = "Default template";
            // 
            // comboBoxDefaultTemplate
            // 
            this.comboBoxDefaultTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDefaultTemplate.FormattingEnabled = true;
            this.comboBoxDefaultTemplate.Location = new System.Drawing.Point(6, 25);
            this.comboBoxDefaultTemplate.Name = "comboBoxDefaultTemplate";
            this.comboBoxDefaultTemplate.Size = new System.Drawing.Size(182, 21);
            this.comboBoxDefaultTemplate.TabIndex = 3;
            this.comboBoxDefaultTemplate.SelectedIndexChanged += new System.EventHandler(this.comboBoxDefaultTemplate_SelectedIndexChanged);
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(6, 52);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(411, 212);
            this.listBox1.TabIndex = 4;
            this.listBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TemplateSettings_KeyUp);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(342, 270);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(75, 23);
            this.buttonDelete.TabIndex = 5;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // TemplateSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.comboBoxDefaultTemplate);
            this.Controls.Add(this.label1);
            this.Name = "TemplateSettings";
            this.Size = new System.Drawing.Size(430, 329);
            this.Load += new System.EventHandler(this.OnLoadSettings_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TemplateSettings_KeyUp);
            this.Resize += new System.EventHandler(this.TemplateSettings_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
