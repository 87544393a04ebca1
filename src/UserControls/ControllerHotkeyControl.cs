/*
 * A WinForms control that edits one hotkey entry, which is either a controller input held in _ch
 * or a keyboard/mouse hotkey held by the child HotkeyControl; the Active flag on each object marks
 * which one is in use, and the two SetHotkey overloads flip it. PopulateBoxes rebuilds a chain of
 * dropdowns in dependency order (effect, source, type, subtypes, comparator), filling each from
 * enum names and preselecting the stored value while that box's change handler is detached. The
 * user-driven handlers parse the selection back into the hotkey fields and refresh the boxes that
 * depend on it. After each change the control's height is fitted to its lowest visible child, and
 * a profile picker is shown for template-related effects. The close button raises
 * CloseButtonClicked with the control itself as sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DuckerLibrary;
using Button = DuckerLibrary.Button;
using Type = DuckerLibrary.Type;


namespace UserControls
{
    public class ControllerHotkeyControl : UserControl
    {
        /// <summary>
        /// Raised from CloseButton1_Click with this control as sender, so a host can tell which
        /// entry to remove.
        /// </summary>
        public delegate void CloseButtonClickedEventHandler(object sender);
        public event CloseButtonClickedEventHandler CloseButtonClicked;

        /// <summary>
        /// Stored by SetSettings; nothing else in this class reads it.
        /// </summary>
        private Settings _set;
        /// <summary>
        /// The controller hotkey being edited; null until SetHotkey(ControllerHotkey) is called,
        /// and its Active flag decides whether the controller boxes or the keyboard/mouse control
        /// are shown.
        /// </summary>
        private ControllerHotkey _ch;

        /// <summary>
        /// Designer container, disposed in Dispose when set; nothing here assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox comboBox_Effect;
        private System.Windows.Forms.ComboBox comboBox_Type;
        private System.Windows.Forms.ComboBox comboBox_Subtype1;
        private System.Windows.Forms.ComboBox comboBox_Subtype2;
        private System.Windows.Forms.ComboBox comboBox_Comparer;
        private System.Windows.Forms.ComboBox comboBox_Source;
        private System.Windows.Forms.NumericUpDown numericUpDown_ComparisonTarget;
        private HotkeyControl hotkeyControl1;
        private CloseButton closeButton1;
        private System.Windows.Forms.ComboBox comboBox_profileSelector;
        private ProfileSelectorList profileSelectorList1;


        public ControllerHotkeyControl()
        {
            InitializeComponent();
            // Runs with _ch still null, so the keyboard/mouse layout is chosen.
            PopulateBoxes();
            closeButton1.Click += new EventHandler(CloseButton1_Click);
            // Must follow PopulateBoxes, because GetLowestControl only measures controls that are
            // visible.
            this.Height = GetLowestControl();
            // The profile list can change its own size, so the height is fitted again whenever it
            // does.
            profileSelectorList1.ClientSizeChanged += ProfileSelectorList1_ClientSizeChanged;
        }

        private void ProfileSelectorList1_ClientSizeChanged(object sender, EventArgs e)
        {
            this.Height = GetLowestControl();
        }

        private void CloseButton1_Click(object sender, EventArgs e)
        {
            // The null check keeps a click from throwing when no host has subscribed.
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this);
            }
        }


        /// <summary>
        /// Returns the same object as GetHotkey; null before SetHotkey(ControllerHotkey).
        /// </summary>
        public ControllerHotkey GetControllerHotkey()
        {
            return this._ch;
        }

        public MouseKeyboardHotkey GetMouseKeyboardHotkey()
        {
            return this.hotkeyControl1.Hotkey;
        }

        /// <summary>
        /// Profile names come from the keys of TemplateDictionary; the dropdown gets them for
        /// LoadTemplate and the list gets the whole dictionary for SwapTemplate.
        /// </summary>
        public void SetSettings(Settings set)
        {
            this._set = set;											// Sets the Settings
            this.comboBox_profileSelector.Items.AddRange(set.TemplateDictionary.Keys.ToArray());			// Adds the profile names to the profile selector box
            this.profileSelectorList1.SetProfiles(set.TemplateDictionary);
        }

        /// <summary>
        /// ch must be non-null because it is dereferenced at once. Active is set before
        /// PopulateBoxes because PopulateBoxes, PopulateEffect and PopulateSource branch on it; the
        /// keyboard/mouse hotkey, if any, is deactivated so only one is active.
        /// </summary>
        public void SetHotkey(ControllerHotkey ch)
        {
            this._ch = ch;
            this._ch.Active = true;
            this.profileSelectorList1.SetHotkey(this._ch);
            if (this.hotkeyControl1.Hotkey != null)
            {
                this.hotkeyControl1.Hotkey.Active = false;
            }
            PopulateBoxes();
            this.Height = GetLowestControl();
        }

        /// <summary>
        /// Mirror of the controller overload: kd must be non-null, becomes the active hotkey, and
        /// any controller hotkey is deactivated before the boxes are rebuilt.
        /// </summary>
        public void SetHotkey(MouseKeyboardHotkey kd)
        {
            this.hotkeyControl1.Hotkey = kd;
            this.hotkeyControl1.Hotkey.Active = true;
            this.profileSelectorList1.SetHotkey(this.hotkeyControl1.Hotkey);
            if (this._ch != null)
            {
                this._ch.Active = false;
            }
            PopulateBoxes();
            this.Height = GetLowestControl();
        }

        /// <summary>
        /// Returns the largest bottom edge among the measured visible children plus 5 px of
        /// padding. With the designer layout and the controller boxes plus the profile list shown:
        /// type 30+21=51, comparer 57+21=78, list 111+20=131, so the result is 136.
        /// </summary>
        private int GetLowestControl()
        {
            int y = 0;
            if (hotkeyControl1.Visible)
            {
                y = Math.Max(y, hotkeyControl1.Location.Y + hotkeyControl1.Height);
            }
            if (comboBox_Type.Visible)
            {
                y = Math.Max(y, comboBox_Type.Location.Y + comboBox_Type.Height);
            }
            if (comboBox_Comparer.Visible)
            {
                y = Math.Max(y, comboBox_Comparer.Location.Y + comboBox_Comparer.Height);
            }
            if (profileSelectorList1.Visible)
            {
                y = Math.Max(y, profileSelectorList1.Location.Y + profileSelectorList1.Height);
            }
            if (comboBox_profileSelector.Visible)
            {
                y = Math.Max(y, comboBox_profileSelector.Location.Y + comboBox_profileSelector.Height);
            }

            return y + 5;
        }

        public ControllerHotkey GetHotkey()
        {
            return this._ch;
        }

        /// <summary>
        /// Sets which group of boxes is visible from the active hotkey, then fills the boxes in
        /// order; the order matters because PopulateType reads the source selection and the subtype
        /// and comparator steps read the type selection.
        /// </summary>
        void PopulateBoxes()
        {
            if (this._ch != null && this._ch.Active)
            {
                this.hotkeyControl1.Visible = false;
                this.comboBox_Comparer.Visible = true;
                this.comboBox_Subtype1.Visible = true;
                this.comboBox_Subtype2.Visible = true;
                this.comboBox_Type.Visible = true;
                this.numericUpDown_ComparisonTarget.Visible = true;
                // Shows the controller hotkey's stored template name in the LoadTemplate dropdown.
                this.comboBox_profileSelector.SelectedItem = this._ch.SwapTemplate;
            }
            else
            {
                this.hotkeyControl1.Visible = true;
                this.comboBox_Comparer.Visible = false;
                this.comboBox_Subtype1.Visible = false;
                this.comboBox_Subtype2.Visible = false;
                this.comboBox_Type.Visible = false;
                this.numericUpDown_ComparisonTarget.Visible = false;
                this.comboBox_profileSelector.SelectedItem = this.hotkeyControl1.Hotkey.SwapTemplate;
            }
            // Both profile selectors start hidden; PopulateEffect shows at most the one matching
            // the selected effect.
            this.profileSelectorList1.Visible = false;
            this.comboBox_profileSelector.Visible = false;

            PopulateEffect();
            PopulateSource();
            PopulateType();
            PopulateSubtype1();
            PopulateSubtype2();
            PopulateComparator();
            SetProfileSelectorLocations();
        }

        /// <summary>
        /// Fills the effect box and selects the active hotkey's effect; the handler is detached so
        /// this rebinding does not write the default or the reselected effect back into the
        /// hotkeys.
        /// </summary>
        void PopulateEffect()
        {
            this.comboBox_Effect.SelectedIndexChanged -= this.comboBox_Effect_SelectedIndexChanged;

            // Clearing the DataSource first forces the box to rebind to the new name array.
            comboBox_Effect.DataSource = null;
            comboBox_Effect.DataSource = Enum.GetNames(typeof(HotkeyEffects));
            // Falls back to the first entry when binding left no selection.
            if (comboBox_Effect.SelectedIndex < 0)
            {
                comboBox_Effect.SelectedIndex = 0;
            }

            // FindStringExact matches the enum value's name against the bound names; with neither
            // hotkey active, the first entry stays selected.
            if (this._ch != null && this._ch.Active)
            {
                comboBox_Effect.SelectedIndex = comboBox_Effect.FindStringExact(this._ch.Effect.ToString());
            }
            else if (this.hotkeyControl1.Hotkey != null && this.hotkeyControl1.Hotkey.Active)
            {
                comboBox_Effect.SelectedIndex = comboBox_Effect.FindStringExact(this.hotkeyControl1.Hotkey.Effect.ToString());
            }
            HotkeyEffects effect;
            // If the name doesn't parse, TryParse leaves effect at the enum's default value.
            Enum.TryParse(comboBox_Effect.SelectedItem.ToString(), out effect);

            // SwapTemplate shows the multi-profile list and LoadTemplate the single dropdown; a
            // given effect shows at most one of them.
            if (effect == HotkeyEffects.SwapTemplate)
            {
                this.profileSelectorList1.Visible = true;
            }
            else
            {
                this.profileSelectorList1.Visible = false;
            }
            if (effect == HotkeyEffects.LoadTemplate)
            {
                this.comboBox_profileSelector.Visible = true;
            }
            else
            {
                this.comboBox_profileSelector.Visible = false;
            }
            this.comboBox_Effect.SelectedIndexChanged += this.comboBox_Effect_SelectedIndexChanged;
        }

        /// <summary>
        /// Source isn't stored on either hotkey; it is derived from which one is active. The
        /// handler is detached because comboBox_Source_SelectedIndexChanged would flip Active flags
        /// and visibility.
        /// </summary>
        void PopulateSource()
        {
            this.comboBox_Source.SelectedIndexChanged -= comboBox_Source_SelectedIndexChanged;
            this.comboBox_Source.DataSource = null;
            this.comboBox_Source.DataSource = Enum.GetNames(typeof(HotkeySource));
            // With neither hotkey active, the source stays on the first name.
            if (this.comboBox_Source.SelectedIndex < 0)
            {
                this.comboBox_Source.SelectedIndex = 0;
            }
            if (this._ch != null && this._ch.Active)
            {
                this.comboBox_Source.SelectedIndex = this.comboBox_Source.FindStringExact(HotkeySource.Controller.ToString());
            }
            else if (this.hotkeyControl1.Hotkey != null && this.hotkeyControl1.Hotkey.Active)
            {
                this.comboBox_Source.SelectedIndex = this.comboBox_Source.FindStringExact(HotkeySource.KeyboardOrMouse.ToString());
            }
            this.comboBox_Source.SelectedIndexChanged += comboBox_Source_SelectedIndexChanged;
        }

        /// <summary>
        /// Sets controller-box visibility by source and fills the type box; for a source other than
        /// None or Controller the visibility left by the caller is kept.
        /// </summary>
        void PopulateType()
        {
            this.comboBox_Type.SelectedIndexChanged -= this.comboBox_Type_SelectedIndexChanged;

            HotkeySource isController;
            // A failed parse leaves isController at the enum's default value.
            Enum.TryParse(this.comboBox_Source.SelectedItem.ToString(), out isController);
            // Subtype2 is never shown here; PopulateSubtype2 decides that on its own.
            if (isController == HotkeySource.None)
            {
                this.comboBox_Type.Visible = false;
                this.comboBox_Subtype1.Visible = false;
                this.comboBox_Subtype2.Visible = false;
                this.comboBox_Comparer.Visible = false;
                this.numericUpDown_ComparisonTarget.Visible = false;
            }
            else if (isController == HotkeySource.Controller)
            {
                this.comboBox_Type.Visible = true;
                this.comboBox_Subtype1.Visible = true;
                this.comboBox_Comparer.Visible = true;
                this.numericUpDown_ComparisonTarget.Visible = true;

            }

            this.comboBox_Type.DataSource = null;

            string[] typeStrings = Enum.GetNames(typeof(Type));
            this.comboBox_Type.DataSource = typeStrings;

            if (this.comboBox_Type.SelectedIndex < 0)
            {
                this.comboBox_Type.SelectedIndex = 0;
            }
            // Preselects the stored type whenever a controller hotkey exists, even if it is not
            // the active one.
            if (this._ch != null)
            {
                this.comboBox_Type.SelectedIndex = this.comboBox_Type.FindStringExact(this._ch.HotkeyType.ToString());
            }
            this.comboBox_Type.SelectedIndexChanged += this.comboBox_Type_SelectedIndexChanged;
        }

        /// <summary>
        /// The subtype list depends on the selected type: Button names, Direction names, or the
        /// literal Left/Right for sticks and triggers. Any other type disables Subtype1, the
        /// comparer and the target instead.
        /// </summary>
        void PopulateSubtype1()
        {
            this.comboBox_Subtype1.SelectedIndexChanged -= this.comboBox_Subtype1_SelectedIndexChanged;
            if (this.comboBox_Type.SelectedItem == null)
            {
                return;
            }
            Type type;
            Enum.TryParse(this.comboBox_Type.SelectedItem.ToString(), out type);
            this.comboBox_Subtype1.Enabled = true;
            this.comboBox_Comparer.Enabled = true;
            this.numericUpDown_ComparisonTarget.Enabled = true;

            if (type == Type.Button)
            {
                this.comboBox_Subtype1.DataSource = null;
                this.comboBox_Subtype1.DataSource = Enum.GetNames(typeof(Button));
                if (this.comboBox_Subtype1.SelectedIndex < 0)
                {
                    this.comboBox_Subtype1.SelectedIndex = 0;
                }
                if (this._ch != null)
                {
                    this.comboBox_Subtype1.SelectedIndex = this.comboBox_Subtype1.FindStringExact(this._ch.HotkeyButton.ToString());
                }
            }
            else if (type == Type.DPad)
            {
                this.comboBox_Subtype1.DataSource = null;
                this.comboBox_Subtype1.DataSource = Enum.GetNames(typeof(Direction));
                if (this.comboBox_Subtype1.SelectedIndex < 0)
                {
                    this.comboBox_Subtype1.SelectedIndex = 0;
                }
                if (this._ch != null)
                {
                    this.comboBox_Subtype1.SelectedIndex = this.comboBox_Subtype1.FindStringExact(this._ch.HotkeyDirection.ToString());
                }
            }
            else if (type == Type.ThumbStick)
            {
                this.comboBox_Subtype1.DataSource = null;
                // Items may only be edited once DataSource is null, so the order of these two
                // lines matters.
                this.comboBox_Subtype1.Items.Clear();
                this.comboBox_Subtype1.Items.Add("Left");
                this.comboBox_Subtype1.Items.Add("Right");
                this.comboBox_Subtype1.SelectedIndex = 0;
                if (this._ch != null)
                {
                    // If the stored direction is not Left or Right, FindStringExact returns -1 and
                    // the box is left with no selection.
                    this.comboBox_Subtype1.SelectedIndex = this.comboBox_Subtype1.FindStringExact(this._ch.HotkeyDirection.ToString());
                }
            }
            else if (type == Type.Trigger)
            {
                this.comboBox_Subtype1.DataSource = null;
                this.comboBox_Subtype1.Items.Clear();
                this.comboBox_Subtype1.Items.Add("Left");
                this.comboBox_Subtype1.Items.Add("Right");
                this.comboBox_Subtype1.SelectedIndex = 0;
                if (this._ch != null)
                {
                    // Only a stored Left or Right is applied, so any other direction keeps index 0
                    // (Left).
                    if (this._ch.HotkeyDirection.ToString() == "Left" || this._ch.HotkeyDirection.ToString() == "Right")
                    {
                        this.comboBox_Subtype1.SelectedIndex = this.comboBox_Subtype1.FindStringExact(this._ch.HotkeyDirection.ToString());
                    }
                }
            }
            else
            {
                this.comboBox_Subtype1.Enabled = false;
                this.comboBox_Comparer.Enabled = false;
                this.numericUpDown_ComparisonTarget.Enabled = false;
            }

            this.comboBox_Subtype1.SelectedIndexChanged += this.comboBox_Subtype1_SelectedIndexChanged;
        }

        /// <summary>
        /// Subtype2 is hidden first and only shown for a controller source with ThumbStick, listing
        /// StickDirection names.
        /// </summary>
        void PopulateSubtype2()
        {
            this.comboBox_Subtype2.SelectedIndexChanged -= this.comboBox_Subtype2_SelectedIndexChanged;
            this.comboBox_Subtype2.Visible = false;
            if (this.comboBox_Source.SelectedItem == null || this.comboBox_Type.SelectedItem == null)
            {
                return;
            }
            HotkeySource isController;
            Enum.TryParse(this.comboBox_Source.SelectedItem.ToString(), out isController);
            Type type;
            Enum.TryParse(this.comboBox_Type.SelectedItem.ToString(), out type);
            if (isController == HotkeySource.Controller && type == Type.ThumbStick)
            {
                this.comboBox_Subtype2.DataSource = null;
                this.comboBox_Subtype2.Items.Clear();
                this.comboBox_Subtype2.DataSource = Enum.GetNames(typeof(StickDirection));
                this.comboBox_Subtype2.SelectedIndex = 0;
                this.comboBox_Subtype2.Visible = true;
                if (this._ch != null)
                {
                    this.comboBox_Subtype2.SelectedIndex = this.comboBox_Subtype2.FindStringExact(this._ch.HotkeyStickDirection.ToString());
                }
            }
            this.comboBox_Subtype2.SelectedIndexChanged += this.comboBox_Subtype2_SelectedIndexChanged;
        }

        /// <summary>
        /// The comparer and the numeric target are hidden for Button, DPad or a non-controller
        /// source; otherwise the comparer lists Comparator names and both are loaded from _ch.
        /// </summary>
        void PopulateComparator()
        {
            if (this.comboBox_Type.SelectedItem == null)
            {
                return;
            }
            this.comboBox_Comparer.SelectedIndexChanged -= this.comboBox_Comparer_SelectedIndexChanged;
            Type type;
            Enum.TryParse(this.comboBox_Type.SelectedItem.ToString(), out type);
            HotkeySource isController;
            Enum.TryParse(this.comboBox_Source.SelectedItem.ToString(), out isController);
            if (type == Type.Button || type == Type.DPad || isController != HotkeySource.Controller)
            {
                this.comboBox_Comparer.Visible = false;
                this.numericUpDown_ComparisonTarget.Visible = false;
            }
            else
            {
                this.comboBox_Comparer.Visible = true;
                this.numericUpDown_ComparisonTarget.Visible = true;
                this.comboBox_Comparer.DataSource = null;
                this.comboBox_Comparer.DataSource = Enum.GetNames(typeof(Comparator));
                if (this.comboBox_Comparer.SelectedIndex < 0)
                {
                    this.comboBox_Comparer.SelectedIndex = 0;
                }
                if (this._ch != null)
                {
                    this.comboBox_Comparer.SelectedIndex = this.comboBox_Comparer.FindStringExact(this._ch.HotkeyComparator.ToString());
                    // NumericUpDown rejects values outside its Minimum and Maximum, so _ch.Value
                    // must lie in the range set in InitializeComponent. Setting Value also raises
                    // ValueChanged, which writes the value back into _ch.
                    this.numericUpDown_ComparisonTarget.Value = (decimal)this._ch.Value;
                }
            }
            this.comboBox_Comparer.SelectedIndexChanged += this.comboBox_Comparer_SelectedIndexChanged;
        }

        /// <summary>
        /// Rebuilds the type and comparator boxes for the chosen source, then switches which hotkey
        /// is active and rebinds the profile list to it. hotkeyControl1.Hotkey must be set, since
        /// both branches dereference it.
        /// </summary>
        private void comboBox_Source_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateType();
            PopulateComparator();
            HotkeySource isController;
            Enum.TryParse(this.comboBox_Source.SelectedItem.ToString(), out isController);
            // If there is no controller hotkey yet, picking Controller only hides the
            // keyboard/mouse control and deactivates its hotkey.
            if (isController == HotkeySource.Controller)
            {
                this.hotkeyControl1.Visible = false;
                if (this._ch != null)
                {
                    this._ch.Active = true;
                    this.profileSelectorList1.SetHotkey(this._ch);
                }
                this.hotkeyControl1.Hotkey.Active = false;
            }
            else
            {
                this.hotkeyControl1.Visible = true;
                this.comboBox_Comparer.Visible = false;
                this.comboBox_Subtype1.Visible = false;
                this.comboBox_Subtype2.Visible = false;
                this.comboBox_Type.Visible = false;
                this.numericUpDown_ComparisonTarget.Visible = false;
                if (this._ch != null)
                {
                    this._ch.Active = false;
                }
                this.hotkeyControl1.Hotkey.Active = true;
                this.profileSelectorList1.SetHotkey(this.hotkeyControl1.Hotkey);
            }
            SetProfileSelectorLocations();
            this.Height = GetLowestControl();
        }

        /// <summary>
        /// The dependent boxes are rebuilt with their handlers detached, so changing the type does
        /// not overwrite the stored button, direction or comparator with the new list's first
        /// entry; only the type itself is written to _ch.
        /// </summary>
        private void comboBox_Type_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateSubtype1();
            PopulateSubtype2();
            PopulateComparator();

            if (this._ch != null)
            {
                Type type;
                Enum.TryParse(this.comboBox_Type.SelectedItem.ToString(), out type);

                this._ch.HotkeyType = type;
            }
            SetProfileSelectorLocations();
            this.Height = GetLowestControl();
        }

        /// <summary>
        /// Writes the chosen subtype into the field that matches the type. For ThumbStick and
        /// Trigger the Left/Right strings are parsed as Direction; a failed parse stores
        /// Direction's default value.
        /// </summary>
        private void comboBox_Subtype1_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateSubtype2();
            PopulateComparator();

            if (this._ch != null)
            {

                Type _type;
                Enum.TryParse(this.comboBox_Type.SelectedItem.ToString(), out _type);
                if (_type == Type.Button)
                {
                    Button button;
                    Enum.TryParse(this.comboBox_Subtype1.SelectedItem.ToString(), out button);
                    this._ch.HotkeyButton = button;
                }
                else if (_type == Type.DPad || _type == Type.ThumbStick || _type == Type.Trigger)
                {
                    Direction direction;
                    Enum.TryParse(this.comboBox_Subtype1.SelectedItem.ToString(), out direction);
                    this._ch.HotkeyDirection = direction;
                }
            }
        }

        /// <summary>
        /// Only ThumbStick uses the second subtype, so other types leave HotkeyStickDirection
        /// unchanged.
        /// </summary>
        private void comboBox_Subtype2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._ch != null)
            {
                Type type;
                Enum.TryParse(this.comboBox_Type.SelectedItem.ToString(), out type);
                if (type == Type.ThumbStick)
                {
                    StickDirection stickDirection;
                    Enum.TryParse(this.comboBox_Subtype2.SelectedItem.ToString(), out stickDirection);
                    this._ch.HotkeyStickDirection = stickDirection;
                }
            }
        }

        /// <summary>
        /// Only ThumbStick and Trigger store a comparator, matching the types for which
        /// PopulateComparator shows the box.
        /// </summary>
        private void comboBox_Comparer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._ch != null)
            {
                Type type;
                Enum.TryParse(this.comboBox_Type.SelectedItem.ToString(), out type);
                if (type == Type.ThumbStick || type == Type.Trigger)
                {
                    Comparator comparator;
                    Enum.TryParse(this.comboBox_Comparer.SelectedItem.ToString(), out comparator);
                    this._ch.HotkeyComparator = comparator;
                }
            }
        }

        private void comboBox_ComparisonTarget_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stores the target as float. This also fires when PopulateComparator assigns Value,
        /// writing back the value that was just read.
        /// </summary>
        private void numericUpDown_ComparisonTarget_ValueChanged(object sender, EventArgs e)
        {
            if (this._ch != null)
            {
                this._ch.Value = (float)this.numericUpDown_ComparisonTarget.Value;
            }
        }

        /// <summary>
        /// The chosen effect goes to both hotkeys that exist, active or not. The handler then
        /// toggles the profile selectors and refits the height.
        /// </summary>
        private void comboBox_Effect_SelectedIndexChanged(object sender, EventArgs e)
        {
            HotkeyEffects effect;
            Enum.TryParse(this.comboBox_Effect.SelectedItem.ToString(), out effect);

            if (this._ch != null)
            {
                this._ch.Effect = effect;
            }
            if (this.hotkeyControl1.Hotkey != null)
            {
                this.hotkeyControl1.Hotkey.Effect = effect;
            }
            if (effect == HotkeyEffects.SwapTemplate)
            {
                this.profileSelectorList1.Visible = true;
            }
            else
            {
                this.profileSelectorList1.Visible = false;
            }
            if (effect == HotkeyEffects.LoadTemplate)
            {
                this.comboBox_profileSelector.Visible = true;
            }
            else
            {
                this.comboBox_profileSelector.Visible = false;
            }
            this.Height = GetLowestControl();
        }

        /// <summary>
        /// Stacks both profile selectors 5 px below the lowest row in use; they share one position
        /// because at most one is visible. For example, below comboBox_Type at 30+21 they go to y
        /// 56, below the comparer at 57+21 to y 83, and below hotkeyControl1 at 30+20 to y 55. A
        /// KeyboardOrMouse source matches no branch and leaves them where they are.
        /// </summary>
        private void SetProfileSelectorLocations()
        {
            int topMargin = 5;
            HotkeySource isController;
            Enum.TryParse(this.comboBox_Source.SelectedItem.ToString(), out isController);

            if (isController == HotkeySource.None)
            {
                this.comboBox_profileSelector.Location = new Point(this.comboBox_profileSelector.Location.X, this.hotkeyControl1.Bottom + topMargin);
                this.profileSelectorList1.Location = new Point(this.profileSelectorList1.Location.X, this.hotkeyControl1.Bottom + topMargin);
            }
            else if (isController == HotkeySource.Controller)
            {
                Type _type;
                Enum.TryParse(comboBox_Type.SelectedItem.ToString(), out _type);
                if (_type == Type.Button || _type == Type.DPad)
                {
                    this.comboBox_profileSelector.Location = new Point(this.comboBox_profileSelector.Location.X, this.comboBox_Type.Bottom + topMargin);
                    this.profileSelectorList1.Location = new Point(this.profileSelectorList1.Location.X, this.comboBox_Type.Bottom + topMargin);
                }
                else if (_type == Type.ThumbStick || _type == Type.Trigger)
                {
                    this.comboBox_profileSelector.Location = new Point(this.comboBox_profileSelector.Location.X, this.comboBox_Comparer.Bottom + topMargin);
                    this.profileSelectorList1.Location = new Point(this.profileSelectorList1.Location.X, this.comboBox_Comparer.Bottom + topMargin);
                }
            }
        }

        /// <summary>
        /// Pins the close button 3 px from the top-right corner; at width 382 with a 15 px button
        /// it lands at x 364.
        /// </summary>
        private void ControllerHotkeyControl_Resize(object sender, EventArgs e)
        {
            this.closeButton1.Location = new Point(this.Width - this.closeButton1.Width - 3, 3);
        }

        /// <summary>
        /// SelectionChangeCommitted fires only on user selection, not on the SelectedItem
        /// assignments in PopulateBoxes, so only a user's pick overwrites SwapTemplate on both
        /// hotkeys.
        /// </summary>
        private void comboBox_profileSelector_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (this._ch != null)
            {
                this._ch.SwapTemplate = this.comboBox_profileSelector.SelectedItem.ToString();
            }
            if (this.hotkeyControl1.Hotkey != null)
            {
                this.hotkeyControl1.Hotkey.SwapTemplate = this.comboBox_profileSelector.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Releases the designer container when disposing, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout that GetLowestControl and SetProfileSelectorLocations measure against:
        /// hotkeyControl1 shares its spot with comboBox_Type, and only one of them is shown at a
        /// time. The change handlers are attached here, and the Populate methods detach and
        /// reattach them. The designer height is replaced by GetLowestControl once construction
        /// finishes.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBox_Effect = new System.Windows.Forms.ComboBox();
            this.comboBox_Type = new System.Windows.Forms.ComboBox();
            this.comboBox_Subtype1 = new System.Windows.Forms.ComboBox();
            this.comboBox_Subtype2 = new System.Windows.Forms.ComboBox();
            this.comboBox_Comparer = new System.Windows.Forms.ComboBox();
            this.comboBox_Source = new System.Windows.Forms.ComboBox();
            this.numericUpDown_ComparisonTarget = new System.Windows.Forms.NumericUpDown();
            this.comboBox_profileSelector = new System.Windows.Forms.ComboBox();
            this.profileSelectorList1 = new ProfileSelectorList();
            this.closeButton1 = new CloseButton();
            this.hotkeyControl1 = new HotkeyControl();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ComparisonTarget)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox_Effect
            // 
            this.comboBox_Effect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Effect.FormattingEnabled = true;
            this.comboBox_Effect.Location = new System.Drawing.Point(3, 3);
            this.comboBox_Effect.Name = "comboBox_Effect";
            this.comboBox_Effect.Size = new System.Drawing.Size(121, 21);
            this.comboBox_Effect.TabIndex = 0;
            this.comboBox_Effect.SelectedIndexChanged += new System.EventHandler(this.comboBox_Effect_SelectedIndexChanged);
            // 
            // comboBox_Type
            // 
            this.comboBox_Type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Type.FormattingEnabled = true;
            this.comboBox_Type.Location = new System.Drawing.Point(3, 30);
            this.comboBox_Type.Name = "comboBox_Type";
            this.comboBox_Type.Size = new System.Drawing.Size(121, 21);
            this.comboBox_Type.TabIndex = 1;
            this.comboBox_Type.SelectedIndexChanged += new System.EventHandler(this.comboBox_Type_SelectedIndexChanged);
            // 
            // comboBox_Subtype1
            // 
            this.comboBox_Subtype1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Subtype1.FormattingEnabled = true;
            this.comboBox_Subtype1.Location = new System.Drawing.Point(130, 30);
            this.comboBox_Subtype1.Name = "comboBox_Subtype1";
            this.comboBox_Subtype1.Size = new System.Drawing.Size(121, 21);
            this.comboBox_Subtype1.TabIndex = 2;
            this.comboBox_Subtype1.SelectedIndexChanged += new System.EventHandler(this.comboBox_Subtype1_SelectedIndexChanged);
            // 
            // comboBox_Subtype2
            // 
            this.comboBox_Subtype2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Subtype2.FormattingEnabled = true;
            this.comboBox_Subtype2.Location = new System.Drawing.Point(257, 30);
            this.comboBox_Subtype2.Name = "comboBox_Subtype2";
            this.comboBox_Subtype2.Size = new System.Drawing.Size(121, 21);
            this.comboBox_Subtype2.TabIndex = 3;
            this.comboBox_Subtype2.SelectedIndexChanged += new System.EventHandler(this.comboBox_Subtype2_SelectedIndexChanged);
            // 
            // comboBox_Comparer
            // 
            this.comboBox_Comparer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Comparer.FormattingEnabled = true;
            this.comboBox_Comparer.Location = new System.Drawing.Point(3, 57);
            this.comboBox_Comparer.Name = "comboBox_Comparer";
            this.comboBox_Comparer.Size = new System.Drawing.Size(121, 21);
            this.comboBox_Comparer.TabIndex = 4;
            this.comboBox_Comparer.SelectedIndexChanged += new System.EventHandler(this.comboBox_Comparer_SelectedIndexChanged);
            // 
            // comboBox_Source
            // 
            this.comboBox_Source.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Source.FormattingEnabled = true;
            this.comboBox_Source.Location = new System.Drawing.Point(130, 3);
            this.comboBox_Source.Name = "comboBox_Source";
            this.comboBox_Source.Size = new System.Drawing.Size(121, 21);
            this.comboBox_Source.TabIndex = 6;
            this.comboBox_Source.SelectedIndexChanged += new System.EventHandler(this.comboBox_Source_SelectedIndexChanged);
            // 
            // numericUpDown_ComparisonTarget
            // 
            this.numericUpDown_ComparisonTarget.DecimalPlaces = 2;
            this.numericUpDown_ComparisonTarget.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown_ComparisonTarget.Location = new System.Drawing.Point(130, 58);
            this.numericUpDown_ComparisonTarget.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown_ComparisonTarget.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.numericUpDown_ComparisonTarget.Name = "numericUpDown_ComparisonTarget";
            this.numericUpDown_ComparisonTarget.Size = new System.Drawing.Size(120, 20);
            this.numericUpDown_ComparisonTarget.TabIndex = 7;
            this.numericUpDown_ComparisonTarget.ValueChanged += new System.EventHandler(this.numericUpDown_ComparisonTarget_ValueChanged);
            // 
            // comboBox_profileSelector
            // 
            this.comboBox_profileSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_profileSelector.FormattingEnabled = true;
            this.comboBox_profileSelector.Location = new System.Drawing.Point(3, 84);
            this.comboBox_profileSelector.Name = "comboBox_profileSelector";
            this.comboBox_profileSelector.Size = new System.Drawing.Size(248, 21);
            this.comboBox_profileSelector.TabIndex = 10;
            this.comboBox_profileSelector.SelectionChangeCommitted += new System.EventHandler(this.comboBox_profileSelector_SelectionChangeCommitted);
            // 
            // profileSelectorList1
            // 
            this.profileSelectorList1.Location = new System.Drawing.Point(3, 111);
            this.profileSelectorList1.Name = "profileSelectorList1";
            this.profileSelectorList1.Size = new System.Drawing.Size(248, 20);
            this.profileSelectorList1.TabIndex = 11;
            // 
            // closeButton1
            // 
            this.closeButton1.Location = new System.Drawing.Point(363, 3);
            this.closeButton1.Name = "closeButton1";
            this.closeButton1.Size = new System.Drawing.Size(15, 15);
            this.closeButton1.TabIndex = 9;
            // 
            // hotkeyControl1
            // 
            this.hotkeyControl1.Location = new System.Drawing.Point(3, 30);
            this.hotkeyControl1.Name = "hotkeyControl1";
            this.hotkeyControl1.Size = new System.Drawing.Size(248, 20);
            this.hotkeyControl1.TabIndex = 8;
            // 
            // ControllerHotkeyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.profileSelectorList1);
            this.Controls.Add(this.comboBox_profileSelector);
            this.Controls.Add(this.closeButton1);
            this.Controls.Add(this.hotkeyControl1);
            this.Controls.Add(this.numericUpDown_ComparisonTarget);
            this.Controls.Add(this.comboBox_Source);
            this.Controls.Add(this.comboBox_Comparer);
            this.Controls.Add(this.comboBox_Subtype2);
            this.Controls.Add(this.comboBox_Subtype1);
            this.Controls.Add(this.comboBox_Type);
            this.Controls.Add(this.comboBox_Effect);
            this.Name = "ControllerHotkeyControl";
            this.Size = new System.Drawing.Size(382, 219);
            this.Resize += new System.EventHandler(this.ControllerHotkeyControl_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_ComparisonTarget)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
