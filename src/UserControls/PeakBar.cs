/*
 * Draws a horizontal level meter for a value given as a fraction of the width, in one of four fill
 * styles. It also shows a decaying peak marker, an optional threshold line and two draggable limit
 * markers. Redraw stores the value and threshold and invalidates, and the Paint handler passes
 * them to Draw. Mouse handlers track hover and drag on the limit markers, move Min and Max while
 * dragging and raise Changed on each move. The two gradient brushes are built for the current
 * width, stretched on Resize by ScaleGradientBrushes and disposed in the Disposed handler.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System;
using UserControls;

namespace UserControls
{
    public class PeakBar : UserControl
    {
        public PeakBar()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.Disposed += PeakBar_Disposed;
            CreateGradientBrushes();
        }

        /// <summary>
        /// Records the width the brushes were built for, which ScaleGradientBrushes later divides
        /// by. The second brush uses a colour blend: solid green to half the width, green to yellow
        /// up to 80%, solid yellow to 90%, then yellow to red at the end.
        /// </summary>
        private void CreateGradientBrushes()
        {
            _previousWidth = this.ClientRectangle.Width;
            _gradientBrush = new LinearGradientBrush(this.ClientRectangle, _startColor, _endColor, 0, false);
            _tripleGradientBrush = new LinearGradientBrush(this.ClientRectangle, Color.Black, Color.Black, 0, false);
            ColorBlend cb = new ColorBlend();
            cb.Positions = new[] { 0f, 0.5f, 0.8f, 0.9f, 1f };
            cb.Colors = new[] { Color.Green, Color.Green, Color.Yellow, Color.Yellow, Color.Red };
            _tripleGradientBrush.InterpolationColors = cb;
        }

        private void ScaleGradientBrushes()
        {
            int newWidth = this.ClientRectangle.Width;
            // no width to scale to (e.g. a minimized window): keep the brushes for the last width
            if (newWidth == 0)
            {
                return;
            }

            if (_gradientBrush == null || _tripleGradientBrush == null)
            {
                CreateGradientBrushes();
            }
            // Stretches the brushes horizontally by the ratio of new to old width instead of
            // rebuilding them; for example, going from 200 to 300 pixels scales by 1.5. The
            // transforms accumulate on each brush, so _previousWidth must be updated after every
            // call.
            _gradientBrush.ScaleTransform(newWidth / _previousWidth, 1f);
            _tripleGradientBrush.ScaleTransform(newWidth / _previousWidth, 1f);
            _previousWidth = newWidth;
        }

        /// <summary>
        /// Only the two gradient brushes belong to the instance; the static solid brushes are
        /// shared and are not released here.
        /// </summary>
        private void PeakBar_Disposed(object sender, EventArgs e)
        {
            _gradientBrush.Dispose();
            _tripleGradientBrush.Dispose();
        }

        // 0: fixed green, yellow and red segments
        // 1: green to red gradient
        // 2: solid volume colour
        // 3: piecewise green, yellow and red gradient
        public enum BarType { Segments, Gradient, MinMax, Trigger }

        public BarType Type
        {
            get { return (BarType)type; }
            set
            {
                type = (int)value;
            }
        }

        // the starting limit (dB)
        public float Min
        {
            // Draw and the drag code treat this as a fraction of the width in 0..1. The default -1
            // hides the min marker, and so does any value above Max.
            get { return _limMin; }
            set
            {
                _limMin = value;
            }
        }

        // the ending limit (dB)
        public float Max
        {
            // Also a width fraction; the max marker shows only when Max is at most 1 and not below
            // Min.
            get { return _limMax; }
            set
            {
                _limMax = value;
            }
        }



        /// <summary>
        /// Only stores the values; drawing happens at the next paint. Several calls between paints
        /// therefore draw only the last values and advance the peak decay once.
        /// </summary>
        public void Redraw(float value, float threshold = -1f)
        {
            _value = value;
            _threshold = threshold;
            this.Invalidate();
        }

        public void Draw(Graphics g, float value, float threshold = -1)
        {
            g.Clear(_backColor);
            // The fill ends at this pixel; for example, at width 347 a value of 0.5 gives 173.
            lim = (int)(value * this.Width);

            switch (type)
            {
                case 0:
                    // from green to red fixed positions. a back square is drawn from the limit to cover what shouldn't be there.

                    g.FillRectangle(Brushes.Green, -1, -1, 0.5f * this.Width, this.Height + 1);
                    g.FillRectangle(Brushes.Yellow, 0.5f * this.Width, -1, 0.75f * this.Width, this.Height + 1);
                    g.FillRectangle(Brushes.Red, 0.75f * this.Width, -1, this.Width, this.Height + 1);
                    // The three colour bands are always painted in full, then covered with
                    // background from lim to the right edge.
                    g.FillRectangle(back, lim, -1, this.Width, this.Height + 1);
                    break;
                case 1:
                    // 1st gradient used
                    g.FillRectangle(_gradientBrush, -1, -1, lim + 1, this.Height + 1);
                    break;
                case 2:
                    // solid volume colour
                    g.FillRectangle(volumeBrush, -1, -1, lim - 1, this.Height + 1);
                    break;
                case 3:
                    // piecewise gradient
                    g.FillRectangle(_tripleGradientBrush, -1, -1, lim + 1, this.Height + 1);
                    break;
            }

            // draw limits
            if (_limMin >= 0 && _limMin <= _limMax)
            {
                // Covers the part left of Min with background, then draws a thinner strip in the
                // volume colour across the middle half of the height there.
                g.FillRectangle(back, -1, -1, _limMin * this.Width + 1, this.Height + 1);
                g.FillRectangle(volumeBrush, -1, (this.Height - 1) / 4, _limMin * this.Width + 1, (this.Height - 1) / 2 - 1);
            }
            if (_limMax <= 1 && _limMax >= _limMin)
            {
                g.FillRectangle(back, _limMax * this.Width - 1, -1, this.Width, this.Height + 1);
            }

            // draw lim triangles
            if (_limMin >= 0 && _limMin <= _limMax)
            {
                PointF p1 = new PointF(_limMin * this.Width, -1);
                PointF p2 = new PointF(_limMin * this.Width, this.Height - 2);
                PointF p3 = new PointF(_limMin * this.Width + this.Height / 2, (this.Height - 2) / 2);

                // The marker is highlighted when it is hovered and no drag is active, or while it
                // is being dragged itself.
                if ((mouseoverMin && !draggingMin && !draggingMax) || draggingMin)
                {
                    g.FillPolygon(limitMouseOverBrush, new[] { p1, p2, p3 });
                }
                else
                {
                    g.FillPolygon(limitBrush, new[] { p1, p2, p3 });
                }
            }
            if (_limMax <= 1 && _limMax >= _limMin)
            {
                // Each marker is a triangle with its flat side at the limit's x and its tip half
                // the height inward: to the right of Min, to the left of Max.
                PointF p1 = new PointF(_limMax * (this.Width - 2), -1);
                PointF p2 = new PointF(_limMax * (this.Width - 2), this.Height - 2);
                PointF p3 = new PointF(_limMax * (this.Width - 2) - this.Height / 2, (this.Height - 2) / 2);

                if ((mouseoverMax && !draggingMin && !draggingMax) || draggingMax)
                {
                    g.FillPolygon(limitMouseOverBrush, new[] { p1, p2, p3 });
                }
                else
                {
                    g.FillPolygon(limitBrush, new[] { p1, p2, p3 });
                }
            }

            // draw the max value
            if (type != 2)
            {
                // calculate the max values
                if (_maxVal - _reduction <= value)
                {
                    // The value has reached the decayed peak, so the peak follows it and the decay
                    // step resets to its base.
                    _maxVal = value;
                    _reduction = _reductionOriginal;
                }
                else
                {
                    // The peak falls by a step that grows on each draw. For example, from 0.8 with
                    // the value at 0.1 it goes to 0.7999, then 0.7997, then 0.7994, speeding up
                    // until it meets the value.
                    _maxVal = _maxVal - _reduction;
                    _reduction = _reduction + _reductionOriginal;
                }

                g.FillRectangle(maxValBrush, _maxVal * this.Width - 2f, -1, 2, this.Height + 1);
            }

            // draw the threshold
            if (threshold > -1f)
            {
                // The default -1 means no threshold. The line is placed against a width 4 pixels
                // narrower than the control.
                g.FillRectangle(thresholdBrush, threshold * (this.Width - 4), -1, 2, this.Height + 1);
            }
        }

        public delegate void ChangedEventHandler(object sender);

        /// <summary>
        /// Raised on each mouse move while a limit is dragged, after Min and Max are updated.
        /// </summary>
        public event ChangedEventHandler Changed;

        private static Color _startColor = Color.Green;
        private static Color _endColor = Color.Red;
        private static Color _backColor = Color.LightGray;
        private static Color _maxValColor = Color.Blue;
        private static Color _thresholdColor = Color.DarkViolet;
        private static Color _limitColor = Color.Black;
        private static Color _limitMouseOverColor = Color.DarkGray;

        private static Brush volumeBrush = new SolidBrush(Color.FromArgb(0, 120, 215));
        private static Brush back = new SolidBrush(_backColor);
        private static Brush limitBrush = new SolidBrush(_limitColor);
        private static Brush limitMouseOverBrush = new SolidBrush(_limitMouseOverColor);
        private static Brush maxValBrush = new SolidBrush(_maxValColor);
        private static Brush thresholdBrush = new SolidBrush(_thresholdColor);

        private int type = 0;
        private float _limMin = -1;
        private float _limMax = -1;
        private float _maxVal = 0;
        // this is dynamic
        private float _reduction = 0.0001f;
        // this stays constant
        private float _reductionOriginal = 0.0001f;
        private int lim = 0;

        private float _threshold = -1;

        // gradient brush calculated for a width. Recalculate when resized.
        private LinearGradientBrush _gradientBrush;
        private LinearGradientBrush _tripleGradientBrush;
        private float _previousWidth = 0;

        private float _value = 0;

        DateTime _previous = DateTime.Now;

        private bool mouseoverMin = false;
        private bool mouseoverMax = false;

        private bool draggingMin = false;
        private bool draggingMax = false;

        private IContainer components;

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            // A press starts a drag only if the pointer already hovers a marker, and MouseMove
            // never flags both at once.
            if (e.Button == MouseButtons.Left && mouseoverMin)
            {
                draggingMin = true;
            }
            else if (e.Button == MouseButtons.Left && mouseoverMax)
            {
                draggingMax = true;
            }
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                draggingMin = false;
                draggingMax = false;
            }
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            // Distances from the pointer to each limit as fractions of the width. Within 0.04
            // (about 14 pixels at width 347) a marker counts as hovered; the nearer one wins and
            // Min takes ties. No repaint is requested here, so highlights and moved markers appear
            // at the next paint.
            float dMin = Math.Abs(((float)e.Location.X) / Width - _limMin);
            float dMax = Math.Abs(((float)e.Location.X) / Width - _limMax);

            if (dMin < 0.04f && dMin <= dMax)
            {
                mouseoverMin = true;
                mouseoverMax = false;
            }
            else if (dMax < 0.04f && dMax < dMin)
            {
                mouseoverMax = true;
                mouseoverMin = false;
            }
            else
            {
                mouseoverMin = false;
                mouseoverMax = false;
            }

            // drag the limits
            if (draggingMin)
            {
                // The pointer's x is clamped to 0..1. Pushing Min past Max drags Max along, so Min
                // never exceeds Max; the Max branch does the reverse.
                _limMin = Math.Max(Math.Min((float)e.Location.X / Width, 1f), 0f);
                if (_limMin > _limMax)
                {
                    _limMax = _limMin;
                }

                if (Changed != null)
                {
                    Changed(this);
                }
            }
            else if (draggingMax)
            {
                _limMax = Math.Max(Math.Min((float)e.Location.X / Width, 1f), 0f);
                if (_limMax < _limMin)
                {
                    _limMin = _limMax;
                }

                if (Changed != null)
                {
                    Changed(this);
                }
            }
        }

        private void PeakBar_Resize(object sender, EventArgs e)
        {
            ScaleGradientBrushes();
        }

        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            // Leaving clears hover but not a drag in progress; only a left button release ends a
            // drag.
            mouseoverMax = false;
            mouseoverMin = false;
        }

        private void PeakBar_Paint(object sender, PaintEventArgs e)
        {
            Draw(e.Graphics, _value, _threshold);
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
            this.SuspendLayout();
            // 
            // PeakBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Name = "PeakBar";
            this.Size = new System.Drawing.Size(347, 150);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.PeakBar_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            this.Resize += new System.EventHandler(this.PeakBar_Resize);
            this.ResumeLayout(false);

        }
    }
}
