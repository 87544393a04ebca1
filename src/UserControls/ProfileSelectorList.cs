/*
 * Keeps a vertical stack of drop-down lists, each offering the keys of the dictionary passed to
 * SetProfiles, and writes the chosen names into the Templates list of the hotkey passed to
 * SetHotkey. SetProfiles must come before any list is added, since AddCombobox reads the keys. A
 * hotkey must be set before a list is removed or changed, since both write to it. The control
 * grows by each added list's height plus 3 pixels and shrinks by the same amount on removal.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System;
using System.Collections.Generic;
using UserControls;
using DuckerLibrary;
using Button = System.Windows.Forms.Button;

namespace UserControls
{
    public class ProfileSelectorList : UserControl
    {
        public ProfileSelectorList()
        {
            InitializeComponent();
        }

        private Dictionary<String, List<TemplateDASC>> _templates;

        public void SetProfiles(Dictionary<String, List<TemplateDASC>> templates)
        {
            this._templates = templates;
        }

        public HotkeyBase _th;

        private IContainer components;
        private Button addButton;
        private Button removeButton;

        public void SetHotkey(HotkeyBase th)
        {
            this._th = th;

            // init the combobox lists
            if (_th.Templates != null)
            {
                // Each removal rewrites the hotkey's Templates from the remaining lists. So the
                // saved names are put back before one list per saved name is rebuilt.
                var savedTemplates = th.Templates;
                while (RemoveCombobox()) ;
                th.Templates = savedTemplates;
                foreach (String template in savedTemplates)
                {
                    AddCombobox(template);
                }
            }
        }

        public void AddCombobox(String profile)
        {
            ComboBox cb = new ComboBox();
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            cb.Items.AddRange(_templates.Keys.ToArray());
            cb.Bounds = GetBottom();
            cb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // The add and remove buttons are anchored to the bottom, so growing the control keeps
            // them below the lists.
            this.Height += cb.Height + 3;
            this.Controls.Add(cb);

            // An empty name leaves the list with no selection, which SetHotkeyTemplates skips.
            if (profile != "")
            {
                cb.SelectedItem = profile;
            }

            cb.SelectionChangeCommitted += Cb_SelectionChangeCommitted;
        }

        /// <summary>
        /// Returns false when no combobox is left, which ends the removal loop in SetHotkey.
        /// </summary>
        public bool RemoveCombobox()
        {
            Control ctrl = null;

            // remove last combobox
            foreach (var control in this.Controls)
            {
                // Picks the list with the greatest Bottom, which is the last one in the stack.
                if (control.GetType() == typeof(ComboBox))
                {
                    if (ctrl == null)
                    {
                        ctrl = (Control)control;
                    }
                    else if (((Control)control).Bottom > ctrl.Bottom)
                    {
                        ctrl = (Control)control;
                    }
                }
            }

            if (ctrl != null)
            {
                this.Height += -(ctrl.Height + 3);
                this.Controls.Remove(ctrl);
                ctrl.Dispose();
                SetHotkeyTemplates();
                return true;
            }

            return false;
        }

        private Rectangle GetBottom()
        {
            // With no list present this default rectangle is used. Otherwise the new list copies
            // the left, width and height of the lowest list and sits 3 pixels below it.
            Rectangle rect = new Rectangle(0, 0, 248, 21);
            foreach (Control ctrl in this.Controls)
            {
                // get bottom control and snap the new combobox below it
                if (ctrl.Bounds.Bottom >= rect.Bottom && ctrl.GetType() == typeof(ComboBox))
                {
                    rect = new Rectangle(ctrl.Left, ctrl.Bottom + 3, ctrl.Width, ctrl.Height);
                }
            }

            return rect;
        }

        private void Cb_SelectionChangeCommitted(object sender, EventArgs e)
        {
            SetHotkeyTemplates();
        }

        // set the hotkey template from the templates group
        private void SetHotkeyTemplates()
        {
            List<String> templates = new List<string>();
            // Names are collected in the order the lists appear in Controls, and lists with
            // nothing selected add no entry.
            foreach (var control in this.Controls)
            {
                if (control.GetType() == typeof(ComboBox) && (control as ComboBox).SelectedItem != null)
                {
                    templates.Add((control as ComboBox).SelectedItem.ToString());
                }
            }

            _th.Templates = templates;
        }


        private void ProfileSelectorList_Load(object sender, EventArgs e)
        {

        }

        private void addButton_Click(object sender, EventArgs e)
        {
            AddCombobox("");
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            RemoveCombobox();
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
            this.addButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // addButton
            // 
            this.addButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.addButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.addButton.Location = new System.Drawing.Point(-1, 1);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(27, 22);
            this.addButton.TabIndex = 1;
            this.addButton.Text = "+";
            this.addButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.removeButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.removeButton.Location = new System.Drawing.Point(32, 1);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(27, 22);
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = "-";
            this.removeButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // ProfileSelectorList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.addButton);
            this.Name = "ProfileSelectorList";
            this.Size = new System.Drawing.Size(363, 22);
            this.Load += new System.EventHandler(this.ProfileSelectorList_Load);
            this.ResumeLayout(false);

        }
    }
}
