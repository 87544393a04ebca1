/*
 * Edits a PeakFunction in place and plots its gain against the peak level. LoadFunction copies the
 * object's release formula, both powers and LimitControl into the combo box, the two knobs and the
 * check box. Each handler writes one setting back to that same object and then calls Edited, which
 * repaints and raises Changed. The paint handler draws the graph to the left of the controls from
 * the object's ValueAt, so every edit shows up on the next paint.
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
    /// Shows the gain curve of a PeakFunction over the peak level and edits its release formula,
    /// both powers (0 to 1 on the knobs) and LimitControl. Edits go to the object handed in.
    /// </summary>
    public class Abox : UserControl
    {
        /// <summary>
        /// Listeners get only the sender; they read the new settings from Function.
        /// </summary>
        public delegate void ChangedEventHandler(object sender);
        public event ChangedEventHandler Changed;

        public Abox()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
            // The items must be in the list before LoadFunction runs, or setting SelectedItem
            // could not match the stored formula.
            comboBoxFormula.Items.AddRange(new object[] { Functions.Function.Formula.Line, Functions.Function.Formula.Sine, Functions.Function.Formula.onePerX, Functions.Function.Formula.Hybrid });
            // At this point _function is the field's default PeakFunction, because field
            // initializers run before the constructor body.
            LoadFunction();
        }

        /// <summary>
        /// Setting this replaces the object that later edits write to, reloads every control from
        /// it and redraws the curve.
        /// </summary>
        public PeakFunction Function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
                LoadFunction();
                this.Invalidate();
            }
        }

        /// <summary>
        /// _loading keeps the combo box and check box handlers from writing the loaded values back
        /// and raising Changed while the controls are being filled.
        /// </summary>
        private void LoadFunction()
        {
            _loading = true;
            comboBoxFormula.SelectedItem = _function.ReleaseFormula;
            rotaryPower.Value = ToKnob(_function.ReleasePower);
            rotaryPower2.Value = ToKnob(_function.ReleasePower2);
            checkBoxLimit.Checked = _function.LimitControl;
            _loading = false;
        }

        /// <summary>
        /// A power from 0 to 1 as a RotaryButton value (ASRbox shares it)
        /// </summary>
        internal static int ToKnob(float power)
        {
            // Out-of-range powers are clamped first and then rounded to the nearest step: -0.2
            // gives 0 and 1.7 gives RotaryButton.MaxValue.
            return (int)Math.Round(Math.Min(Math.Max(power, 0f), 1f) * RotaryButton.MaxValue);
        }

        /// <summary>
        /// Repaints before notifying, so the curve matches the object by the time listeners react.
        /// </summary>
        private void Edited()
        {
            this.Invalidate();
            if (Changed != null)
            {
                Changed(this);
            }
        }

        private void comboBoxFormula_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_loading && comboBoxFormula.SelectedItem != null)
            {
                _function.ReleaseFormula = (Functions.Function.Formula)comboBoxFormula.SelectedItem;
                Edited();
            }
        }

        private void rotaryPower_Changed(object sender, int value)
        {
            // Dividing by MaxValue maps the knob back to 0..1, which undoes ToKnob up to its
            // rounding.
            _function.ReleasePower = value / (float)RotaryButton.MaxValue;
            Edited();
        }

        private void rotaryPower2_Changed(object sender, int value)
        {
            _function.ReleasePower2 = value / (float)RotaryButton.MaxValue;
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

        private void Abox_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The graph starts at the margin and ends 2 margins short of the combo box, which
            // leaves one font height below it for the axis caption. With the designer size, a
            // combo box at x 327 and a 13-pixel font, r is (8, 8, 303, 212). Math.Max keeps both
            // sides at 1 or more when the control is very small.
            Rectangle r = new Rectangle(_margin, _margin, Math.Max(1, comboBoxFormula.Left - 3 * _margin), Math.Max(1, this.ClientSize.Height - 2 * _margin - this.Font.Height));
            DrawGrid(e.Graphics, r);
            DrawCurve(e.Graphics, r, _function.ValueAt);
            TextRenderer.DrawText(e.Graphics, "Peak level", this.Font, new Point(r.Left, r.Bottom + 1), SystemColors.ControlText);
            TextRenderer.DrawText(e.Graphics, "Gain", this.Font, new Point(r.Left + 2, r.Top + 2), SystemColors.GrayText);
        }

        /// <summary>
        /// The white graph area with a 4 x 4 grid (ASRbox shares it)
        /// </summary>
        internal static void DrawGrid(Graphics g, Rectangle r)
        {
            g.FillRectangle(Brushes.White, r);
            for (int i = 1; i < 4; i++)
            {
                // The loop draws the three inner lines each way, which split the area into
                // quarters; the outer edge comes from the border drawn after it.
                g.DrawLine(Pens.Gainsboro, r.Left + i * r.Width / 4f, r.Top, r.Left + i * r.Width / 4f, r.Bottom);
                g.DrawLine(Pens.Gainsboro, r.Left, r.Top + i * r.Height / 4f, r.Right, r.Top + i * r.Height / 4f);
            }
            // Drawn last, so the grid lines cannot cover the frame.
            g.DrawRectangle(Pens.DarkGray, r);
        }

        /// <summary>
        /// A function's values over 0..1, one point a pixel (ASRbox shares it)
        /// </summary>
        internal static void DrawCurve(Graphics g, Rectangle r, Func<float, float> valueAt)
        {
            // At least two points, so DrawLines gets a line even when the graph is 0 or 1 pixel
            // wide.
            PointF[] points = new PointF[Math.Max(2, r.Width)];
            for (int i = 0; i < points.Length; i++)
            {
                // x runs from 0 at the first point to exactly 1 at the last. With a width of 303,
                // point 302 has x = 1 and lands on r.Right.
                float x = i / (float)(points.Length - 1);
                // Screen y grows downward, so a value of 0 sits on the bottom edge and 1 on the
                // top edge.
                points[i] = new PointF(r.Left + x * r.Width, r.Bottom - valueAt(x) * r.Height);
            }
            using (Pen curve = new Pen(_curveColor, 2))
            {
                g.DrawLines(curve, points);
            }
        }

        private static Color _curveColor = Color.FromArgb(0, 120, 215);
        private const int _margin = 8;

        /// <summary>
        /// Gives the control an object to show and edit before Function is ever set.
        /// </summary>
        private PeakFunction _function = new PeakFunction();
        private bool _loading;

        private IContainer components = null;
        private Label labelFormula;
        private ComboBox comboBoxFormula;
        private Label labelPower;
        private Label labelPower2;
        private RotaryButton rotaryPower;
        private RotaryButton rotaryPower2;
        private CheckBox checkBoxLimit;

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
            this.labelFormula = new System.Windows.Forms.Label();
            this.comboBoxFormula = new System.Windows.Forms.ComboBox();
            this.labelPower = new System.Windows.Forms.Label();
            this.labelPower2 = new System.Windows.Forms.Label();
            this.rotaryPower = new UserControls.RotaryButton();
            this.rotaryPower2 = new UserControls.RotaryButton();
            this.checkBoxLimit = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // the children are anchored to the right against this size
            this.Size = new System.Drawing.Size(465, 241);
            // 
            // labelFormula
            // 
            this.labelFormula.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelFormula.AutoSize = true;
            this.labelFormula.Location = new System.Drawing.Point(327, 8);
            this.labelFormula.Name = "labelFormula";
            this.labelFormula.Text = "Release formula";
            // 
            // comboBoxFormula
            // 
            this.comboBoxFormula.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxFormula.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFormula.Location = new System.Drawing.Point(327, 24);
            this.comboBoxFormula.Name = "comboBoxFormula";
            this.comboBoxFormula.Size = new System.Drawing.Size(130, 21);
            this.comboBoxFormula.TabIndex = 0;
            this.comboBoxFormula.SelectedIndexChanged += new System.EventHandler(this.comboBoxFormula_SelectedIndexChanged);
            // 
            // labelPower
            // 
            this.labelPower.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPower.AutoSize = true;
            this.labelPower.Location = new System.Drawing.Point(327, 56);
            this.labelPower.Name = "labelPower";
            this.labelPower.Text = "Power";
            // 
            // labelPower2
            // 
            this.labelPower2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPower2.AutoSize = true;
            this.labelPower2.Location = new System.Drawing.Point(393, 56);
            this.labelPower2.Name = "labelPower2";
            this.labelPower2.Text = "Power 2";
            // 
            // rotaryPower
            // 
            this.rotaryPower.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rotaryPower.Location = new System.Drawing.Point(327, 72);
            this.rotaryPower.Name = "rotaryPower";
            this.rotaryPower.Size = new System.Drawing.Size(56, 56);
            this.rotaryPower.TabIndex = 1;
            this.rotaryPower.Changed += new UserControls.RotaryButton.ChangedEventHandler(this.rotaryPower_Changed);
            // 
            // rotaryPower2
            // 
            this.rotaryPower2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rotaryPower2.Location = new System.Drawing.Point(393, 72);
            this.rotaryPower2.Name = "rotaryPower2";
            this.rotaryPower2.Size = new System.Drawing.Size(56, 56);
            this.rotaryPower2.TabIndex = 2;
            this.rotaryPower2.Changed += new UserControls.RotaryButton.ChangedEventHandler(this.rotaryPower2_Changed);
            // 
            // checkBoxLimit
            // 
            this.checkBoxLimit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxLimit.Location = new System.Drawing.Point(327, 138);
            this.checkBoxLimit.Name = "checkBoxLimit";
            this.checkBoxLimit.Size = new System.Drawing.Size(130, 20);
            this.checkBoxLimit.TabIndex = 3;
            this.checkBoxLimit.Text = "Limit control";
            this.checkBoxLimit.UseVisualStyleBackColor = true;
            this.checkBoxLimit.CheckedChanged += new System.EventHandler(this.checkBoxLimit_CheckedChanged);
            // 
            // Abox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelFormula);
            this.Controls.Add(this.comboBoxFormula);
            this.Controls.Add(this.labelPower);
            this.Controls.Add(this.labelPower2);
            this.Controls.Add(this.rotaryPower);
            this.Controls.Add(this.rotaryPower2);
            this.Controls.Add(this.checkBoxLimit);
            this.Name = "Abox";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Abox_Paint);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
