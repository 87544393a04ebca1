/*
 * Shows each input coefficient of the PeakFilter passed to SetFilter as its own CoefficientBar and
 * writes every bar edit back to that filter. SetFilter builds the bars and stores each one's index
 * in its Tag. Bar_Changed uses that index to replace one entry in a copy of the list, assigns the
 * copy to the filter, then raises Changed. PlaceBars lays the bars out by hand on SetFilter and on
 * each resize. SetFilter must run before GetInputCoefficients is called or any bar is edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DuckerLibrary;

namespace UserControls
{
    /// <summary>
    /// Shows the input coefficients of a PeakFilter as one bar each (-1 to 1) and edits them. An
    /// edit hands the filter a new list rather than changing its list in place, so a copy of the
    /// old list taken before (a template kept for Cancel) keeps the old values.
    /// </summary>
    public class PeakSmoothingControl : UserControl
    {
        public delegate void ChangedEventHandler(object sender);
        public event ChangedEventHandler Changed;

        public PeakSmoothingControl()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
        }

        /// <summary>
        /// Removes and disposes the previous bars first, so calling it again with another filter
        /// leaves none of the old bars behind; an empty coefficient list leaves only the caption
        /// and the centre line.
        /// </summary>
        public void SetFilter(PeakFilter filter)
        {
            _filter = filter;
            this.SuspendLayout();
            foreach (CoefficientBar bar in _bars)
            {
                this.Controls.Remove(bar);
                bar.Dispose();
            }
            _bars.Clear();
            List<float> coefficients = _filter.InputCoefficients;
            for (int i = 0; i < coefficients.Count; i++)
            {
                CoefficientBar bar = new CoefficientBar();
                // Bar_Changed reads this index to know which coefficient the bar edits.
                bar.Tag = i;
                bar.Value = coefficients[i];
                bar.Changed += Bar_Changed;
                _bars.Add(bar);
                this.Controls.Add(bar);
            }
            // No layout pass on resume, since PlaceBars sets every bar's bounds itself.
            this.ResumeLayout(false);
            PlaceBars();
            this.Invalidate();
        }

        public List<float> GetInputCoefficients()
        {
            // A copy, so the caller can change it without touching the filter's list.
            return new List<float>(_filter.InputCoefficients);
        }

        private void Bar_Changed(object sender, float value)
        {
            List<float> coefficients = new List<float>(_filter.InputCoefficients);
            coefficients[(int)((CoefficientBar)sender).Tag] = value;
            _filter.InputCoefficients = coefficients;
            if (Changed != null)
            {
                Changed(this);
            }
        }

        /// <summary>
        /// At the designer size of 462×235 with a 13 px font: top = 8 + 13 = 21, width = 462 − 16 =
        /// 446, height = 235 − 21 − 8 − 13 = 193. This leaves one font line above for the caption
        /// and one below for the indices; Math.Max keeps both sizes at least 1.
        /// </summary>
        private Rectangle BarArea
        {
            get
            {
                int top = _margin + this.Font.Height;
                return new Rectangle(_margin, top, Math.Max(1, this.ClientSize.Width - 2 * _margin), Math.Max(1, this.ClientSize.Height - top - _margin - this.Font.Height));
            }
        }

        private void PlaceBars()
        {
            if (_bars.Count == 0)
            {
                return;
            }
            Rectangle area = BarArea;
            // For example, 5 bars across 446 px give a slot of 89, a width of min(24, 85) = 24 and
            // an offset of (89 − 24) / 2 = 32 inside the slot. A slot under 8 px still gets a 4 px
            // bar.
            int slot = area.Width / _bars.Count;
            int width = Math.Max(4, Math.Min(_maxBarWidth, slot - 4));
            for (int i = 0; i < _bars.Count; i++)
            {
                _bars[i].Bounds = new Rectangle(area.Left + i * slot + (slot - width) / 2, area.Top, width, area.Height);
                _bars[i].Invalidate();
            }
        }

        private void PeakSmoothingControl_Resize(object sender, EventArgs e)
        {
            PlaceBars();
        }

        private void PeakSmoothingControl_Paint(object sender, PaintEventArgs e)
        {
            Rectangle area = BarArea;
            TextRenderer.DrawText(e.Graphics, "Input coefficients (-1 to 1)", this.Font, new Point(_margin, _margin / 2), SystemColors.GrayText);
            e.Graphics.DrawLine(Pens.Gainsboro, area.Left, area.Top + area.Height / 2f, area.Right, area.Top + area.Height / 2f);
            for (int i = 0; i < _bars.Count; i++)
            {
                // The label box is 12 px wider than its bar and one font line tall, centred just
                // below the bar area.
                Rectangle below = new Rectangle(_bars[i].Left - 6, area.Bottom, _bars[i].Width + 12, this.Font.Height + 2);
                TextRenderer.DrawText(e.Graphics, i.ToString(), this.Font, below, SystemColors.ControlText, TextFormatFlags.HorizontalCenter);
            }
        }

        private const int _margin = 8;
        private const int _maxBarWidth = 24;

        private PeakFilter _filter;
        private List<CoefficientBar> _bars = new List<CoefficientBar>();
        private IContainer components = null;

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
            this.SuspendLayout();
            // 
            // PeakSmoothingControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PeakSmoothingControl";
            this.Size = new System.Drawing.Size(462, 235);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.PeakSmoothingControl_Paint);
            this.Resize += new System.EventHandler(this.PeakSmoothingControl_Resize);
            this.ResumeLayout(false);

        }
    }
}
