/*
 * Each edit from a side control or a drag writes into the current DuckFunction and then calls
 * Edited, which repaints and raises Changed. LoadFunction fills the side controls with _loading
 * set, so the handlers that check it do not write back. Dragging measures from values saved at
 * MouseDown, so each MouseMove recomputes the shares from the press point. Painting draws the
 * grid, dashed boundaries, the curve from ValueAt and the handles in GraphRectangle, with a text
 * row below.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DuckerLibrary;

namespace UserControls
{
    /// <summary>
    /// Shows the volume curve of a DuckFunction over its length and edits it: the two handles on
    /// the curve move the attack/sustain and sustain/release boundaries sideways and the duck level
    /// up and down; the controls beside it set the total length in ms, both formulas, both powers
    /// (0 to 1 on the knobs) and LimitControl. Edits go to the object handed in, and the three
    /// lengths are stored as shares that add up to 1.
    /// </summary>
    public class ASRbox : UserControl
    {
        public delegate void ChangedEventHandler(object sender);
        /// <summary>
        /// Raised only after user edits; setting Function or the length and level setters does not
        /// raise it.
        /// </summary>
        public event ChangedEventHandler Changed;

        public ASRbox()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
            // Both lists hold the same boxed formula values, so assigning the function's formula
            // to SelectedItem finds the matching item.
            object[] formulas = new object[] { Functions.Function.Formula.Line, Functions.Function.Formula.Sine, Functions.Function.Formula.onePerX, Functions.Function.Formula.Hybrid };
            comboBoxAttack.Items.AddRange(formulas);
            comboBoxRelease.Items.AddRange(formulas);
            // Shows the default function, so the control works before Function is set.
            LoadFunction();
        }

        public DuckFunction Function
        {
            get
            {
                return _function;
            }
            // The object is kept, not copied, so edits reach the caller's function; the controls
            // are reloaded without raising Changed.
            set
            {
                _function = value;
                LoadFunction();
                this.Invalidate();
            }
        }

        /// <summary>
        /// These setters write one share each, without adjusting the others or raising Changed. A
        /// caller using them keeps the three shares summing to 1.
        /// </summary>
        public float AttackLength
        {
            set
            {
                _function.AttackLength = value;
                this.Invalidate();
            }
        }

        public float SustainLength
        {
            set
            {
                _function.SustainLength = value;
                this.Invalidate();
            }
        }

        public float ReleaseLength
        {
            set
            {
                _function.ReleaseLength = value;
                this.Invalidate();
            }
        }

        public float DuckPercent
        {
            set
            {
                _function.DuckPercent = value;
                this.Invalidate();
            }
        }

        private void LoadFunction()
        {
            _loading = true;
            // Clamped to the box's range of 0 to 60000 ms so an out-of-range length cannot throw.
            // With _loading set, the clamped value is not written back.
            numericLength.Value = Math.Min(Math.Max(_function.Length, numericLength.Minimum), numericLength.Maximum);
            comboBoxAttack.SelectedItem = _function.AttackFormula;
            comboBoxRelease.SelectedItem = _function.ReleaseFormula;
            rotaryAttackPower.Value = Abox.ToKnob(_function.AttackPower);
            rotaryReleasePower.Value = Abox.ToKnob(_function.ReleasePower);
            checkBoxLimit.Checked = _function.LimitControl;
            _loading = false;
        }

        private void Edited()
        {
            this.Invalidate();
            if (Changed != null)
            {
                Changed(this);
            }
        }

        private void numericLength_ValueChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                _function.Length = (int)numericLength.Value;
                Edited();
            }
        }

        private void comboBoxAttack_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_loading && comboBoxAttack.SelectedItem != null)
            {
                _function.AttackFormula = (Functions.Function.Formula)comboBoxAttack.SelectedItem;
                Edited();
            }
        }

        private void comboBoxRelease_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_loading && comboBoxRelease.SelectedItem != null)
            {
                _function.ReleaseFormula = (Functions.Function.Formula)comboBoxRelease.SelectedItem;
                Edited();
            }
        }

        private void rotaryAttackPower_Changed(object sender, int value)
        {
            // The knob value over RotaryButton.MaxValue gives a power from 0 at zero to 1 at the
            // maximum.
            _function.AttackPower = value / (float)RotaryButton.MaxValue;
            Edited();
        }

        private void rotaryReleasePower_Changed(object sender, int value)
        {
            _function.ReleasePower = value / (float)RotaryButton.MaxValue;
            Edited();
        }

        private void checkBoxLimit_CheckedChanged(object sender, EventArgs e)
        {
            if (!_loading)
            {
                _function.LimitControl = checkBoxLimit.Checked;
                Edited();
            }
        }

        private Rectangle GraphRectangle
        {
            get
            {
                // The graph ends three margins left of numericLength and leaves a text row of font
                // height below it. Math.Max keeps width and height at least 1, so the mouse
                // handlers never divide by 0. Example: at 465 by 240, with numericLength at x 327
                // and a 13-pixel font, r is (8, 8, 303, 211).
                return new Rectangle(_margin, _margin, Math.Max(1, numericLength.Left - 3 * _margin), Math.Max(1, this.ClientSize.Height - 2 * _margin - this.Font.Height));
            }
        }

        // the attack/sustain (first) and sustain/release (second) boundaries at the duck level
        private PointF HandlePoint(Rectangle r, bool second)
        {
            // Shares map to x across the width, and DuckPercent maps to height from the bottom.
            // Example: attack 0.2, sustain 0.5 and level 0.3 in r (8, 8, 303, 211) put the handles
            // at x 68.6 and 220.1, y 155.7.
            float x = _function.AttackLength + (second ? _function.SustainLength : 0f);
            return new PointF(r.Left + x * r.Width, r.Bottom - _function.DuckPercent * r.Height);
        }

        private bool NearHandle(Point p)
        {
            // The hit area reaches 7 pixels each way from a handle centre. It only sets the
            // cursor; MouseDown picks a handle by distance anywhere in the graph.
            Rectangle r = GraphRectangle;
            foreach (bool second in new[] { false, true })
            {
                PointF h = HandlePoint(r, second);
                if (Math.Abs(h.X - p.X) <= _handleRadius + 2 && Math.Abs(h.Y - p.Y) <= _handleRadius + 2)
                {
                    return true;
                }
            }
            return false;
        }

        private void ASRbox_MouseDown(object sender, MouseEventArgs e)
        {
            Rectangle r = GraphRectangle;
            if (e.Button != MouseButtons.Left || !r.Contains(e.Location))
            {
                return;
            }
            // The press point and the function's boundaries and level are saved so MouseMove can
            // measure from them.
            _pressPoint = e.Location;
            _startAttackEnd = _function.AttackLength;
            _startSustainEnd = _function.AttackLength + _function.SustainLength;
            _startLevel = _function.DuckPercent;
            // the nearer boundary is taken; where both coincide, the side of the press decides
            float x = (e.X - r.Left) / (float)r.Width;
            float toFirst = Math.Abs(x - _startAttackEnd);
            float toSecond = Math.Abs(x - _startSustainEnd);
            // Example: a press at x 0.5 with boundaries 0.2 and 0.7 gives distances 0.3 and 0.2,
            // so the sustain end moves. With zero sustain, a press right of the shared point takes
            // the sustain end and a press left takes the attack end, so the two can be pulled
            // apart.
            _dragging = toSecond < toFirst || (toSecond == toFirst && x > _startSustainEnd) ? DragHandle.SustainEnd : DragHandle.AttackEnd;
        }

        private void ASRbox_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging == DragHandle.None)
            {
                // Without a drag, a move only changes the cursor.
                this.Cursor = NearHandle(e.Location) ? Cursors.SizeAll : Cursors.Default;
                return;
            }
            Rectangle r = GraphRectangle;
            float dx = (e.X - _pressPoint.X) / (float)r.Width;
            float dy = (e.Y - _pressPoint.Y) / (float)r.Height;
            float attackEnd = _startAttackEnd;
            float sustainEnd = _startSustainEnd;
            if (_dragging == DragHandle.AttackEnd)
            {
                // The attack end stays between 0 and the pressed sustain end, and the sustain end
                // between the pressed attack end and 1, so no share goes negative.
                attackEnd = Math.Min(Math.Max(_startAttackEnd + dx, 0f), _startSustainEnd);
            }
            else
            {
                sustainEnd = Math.Min(Math.Max(_startSustainEnd + dx, _startAttackEnd), 1f);
            }
            // The three shares are rebuilt from the two ends and add up to 1. Example: ends 0.3
            // and 0.8 give 0.3, 0.5 and 0.2.
            _function.AttackLength = attackEnd;
            _function.SustainLength = sustainEnd - attackEnd;
            _function.ReleaseLength = 1f - sustainEnd;
            // Screen y grows downward, so dy is subtracted. Dragging 21 pixels up in a 211-pixel
            // graph raises the level by about 0.1, clamped to 0..1, and both handles share it.
            _function.DuckPercent = Math.Min(Math.Max(_startLevel - dy, 0f), 1f);
            Edited();
        }

        private void ASRbox_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing any mouse button ends a drag.
            _dragging = DragHandle.None;
        }

        private void ASRbox_Paint(object sender, PaintEventArgs e)
        {
            // Handles are drawn after the curve so they stay on top, and the boundary lines span
            // the full graph height.
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle r = GraphRectangle;
            Abox.DrawGrid(e.Graphics, r);

            PointF first = HandlePoint(r, false);
            PointF second = HandlePoint(r, true);
            using (Pen boundary = new Pen(Color.Silver))
            {
                boundary.DashStyle = DashStyle.Dash;
                e.Graphics.DrawLine(boundary, first.X, r.Top, first.X, r.Bottom);
                e.Graphics.DrawLine(boundary, second.X, r.Top, second.X, r.Bottom);
            }

            Abox.DrawCurve(e.Graphics, r, _function.ValueAt);
            using (SolidBrush handle = new SolidBrush(_handleColor))
            {
                e.Graphics.FillEllipse(handle, first.X - _handleRadius, first.Y - _handleRadius, 2 * _handleRadius, 2 * _handleRadius);
                e.Graphics.FillEllipse(handle, second.X - _handleRadius, second.Y - _handleRadius, 2 * _handleRadius, 2 * _handleRadius);
            }

            // The text sits just under the graph, in the row GraphRectangle reserves; shares are
            // shown as whole percentages.
            TextRenderer.DrawText(e.Graphics, string.Format("Attack {0:0} %  Sustain {1:0} %  Release {2:0} %  Duck level {3:0} %", 100 * _function.AttackLength, 100 * _function.SustainLength, 100 * _function.ReleaseLength, 100 * _function.DuckPercent), this.Font, new Point(r.Left, r.Bottom + 1), SystemColors.ControlText);
        }

        private enum DragHandle { None, AttackEnd, SustainEnd }

        private static Color _handleColor = Color.DarkViolet;
        private const int _margin = 8;
        private const float _handleRadius = 5f;

        private DuckFunction _function = new DuckFunction(false);
        private bool _loading;
        private DragHandle _dragging = DragHandle.None;
        private Point _pressPoint;
        private float _startAttackEnd;
        private float _startSustainEnd;
        private float _startLevel;

        private IContainer components = null;
        private Label labelLength;
        private NumericUpDown numericLength;
        private Label labelAttack;
        private ComboBox comboBoxAttack;
        private Label labelRelease;
        private ComboBox comboBoxRelease;
        private Label labelPowers;
        private RotaryButton rotaryAttackPower;
        private RotaryButton rotaryReleasePower;
        private CheckBox checkBoxLimit;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The side controls sit at x 327 and are anchored right, so they follow the right edge
        /// when the control widens, and GraphRectangle grows with them.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelLength = new System.Windows.Forms.Label();
            this.numericLength = new System.Windows.Forms.NumericUpDown();
            this.labelAttack = new System.Windows.Forms.Label();
            this.comboBoxAttack = new System.Windows.Forms.ComboBox();
            this.labelRelease = new System.Windows.Forms.Label();
            this.comboBoxRelease = new System.Windows.Forms.ComboBox();
            this.labelPowers = new System.Windows.Forms.Label();
            this.rotaryAttackPower = new UserControls.RotaryButton();
            this.rotaryReleasePower = new UserControls.RotaryButton();
            this.checkBoxLimit = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericLength)).BeginInit();
            this.SuspendLayout();
            // the children are anchored to the right against this size
            this.Size = new System.Drawing.Size(465, 240);
            // 
            // labelLength
            // 
            this.labelLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLength.AutoSize = true;
            this.labelLength.Location = new System.Drawing.Point(327, 4);
            this.labelLength.Name = "labelLength";
            this.labelLength.Text = "Length (ms)";
            // 
            // numericLength
            // 
            this.numericLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericLength.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            this.numericLength.Location = new System.Drawing.Point(327, 20);
            this.numericLength.Maximum = new decimal(new int[] { 60000, 0, 0, 0 });
            this.numericLength.Name = "numericLength";
            this.numericLength.Size = new System.Drawing.Size(130, 20);
            this.numericLength.TabIndex = 0;
            this.numericLength.ValueChanged += new System.EventHandler(this.numericLength_ValueChanged);
            // 
            // labelAttack
            // 
            this.labelAttack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAttack.AutoSize = true;
            this.labelAttack.Location = new System.Drawing.Point(327, 46);
            this.labelAttack.Name = "labelAttack";
            this.labelAttack.Text = "Attack formula";
            // 
            // comboBoxAttack
            // 
            this.comboBoxAttack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxAttack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAttack.Location = new System.Drawing.Point(327, 62);
            this.comboBoxAttack.Name = "comboBoxAttack";
            this.comboBoxAttack.Size = new System.Drawing.Size(130, 21);
            this.comboBoxAttack.TabIndex = 1;
            this.comboBoxAttack.SelectedIndexChanged += new System.EventHandler(this.comboBoxAttack_SelectedIndexChanged);
            // 
            // labelRelease
            // 
            this.labelRelease.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRelease.AutoSize = true;
            this.labelRelease.Location = new System.Drawing.Point(327, 88);
            this.labelRelease.Name = "labelRelease";
            this.labelRelease.Text = "Release formula";
            // 
            // comboBoxRelease
            // 
            this.comboBoxRelease.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxRelease.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRelease.Location = new System.Drawing.Point(327, 104);
            this.comboBoxRelease.Name = "comboBoxRelease";
            this.comboBoxRelease.Size = new System.Drawing.Size(130, 21);
            this.comboBoxRelease.TabIndex = 2;
            this.comboBoxRelease.SelectedIndexChanged += new System.EventHandler(this.comboBoxRelease_SelectedIndexChanged);
            // 
            // labelPowers
            // 
            this.labelPowers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPowers.AutoSize = true;
            this.labelPowers.Location = new System.Drawing.Point(327, 130);
            this.labelPowers.Name = "labelPowers";
            this.labelPowers.Text = "Attack / release power";
            // 
            // rotaryAttackPower
            // 
            this.rotaryAttackPower.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rotaryAttackPower.Location = new System.Drawing.Point(327, 146);
            this.rotaryAttackPower.Name = "rotaryAttackPower";
            this.rotaryAttackPower.Size = new System.Drawing.Size(52, 52);
            this.rotaryAttackPower.TabIndex = 3;
            this.rotaryAttackPower.Changed += new UserControls.RotaryButton.ChangedEventHandler(this.rotaryAttackPower_Changed);
            // 
            // rotaryReleasePower
            // 
            this.rotaryReleasePower.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rotaryReleasePower.Location = new System.Drawing.Point(393, 146);
            this.rotaryReleasePower.Name = "rotaryReleasePower";
            this.rotaryReleasePower.Size = new System.Drawing.Size(52, 52);
            this.rotaryReleasePower.TabIndex = 4;
            this.rotaryReleasePower.Changed += new UserControls.RotaryButton.ChangedEventHandler(this.rotaryReleasePower_Changed);
            // 
            // checkBoxLimit
            // 
            this.checkBoxLimit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxLimit.Location = new System.Drawing.Point(327, 202);
            this.checkBoxLimit.Name = "checkBoxLimit";
            this.checkBoxLimit.Size = new System.Drawing.Size(130, 20);
            this.checkBoxLimit.TabIndex = 5;
            this.checkBoxLimit.Text = "Limit control";
            this.checkBoxLimit.UseVisualStyleBackColor = true;
            this.checkBoxLimit.CheckedChanged += new System.EventHandler(this.checkBoxLimit_CheckedChanged);
            // 
            // ASRbox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelLength);
            this.Controls.Add(this.numericLength);
            this.Controls.Add(this.labelAttack);
            this.Controls.Add(this.comboBoxAttack);
            this.Controls.Add(this.labelRelease);
            this.Controls.Add(this.comboBoxRelease);
            this.Controls.Add(this.labelPowers);
            this.Controls.Add(this.rotaryAttackPower);
            this.Controls.Add(this.rotaryReleasePower);
            this.Controls.Add(this.checkBoxLimit);
            this.Name = "ASRbox";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ASRbox_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ASRbox_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ASRbox_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ASRbox_MouseUp);
            ((System.ComponentModel.ISupportInitialize)(this.numericLength)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
