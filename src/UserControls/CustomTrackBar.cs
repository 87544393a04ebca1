/*
 * Turns mouse presses and drags into thumb values from 0 to 1, and draws the track with one or two
 * arrow-shaped thumbs. XOf and ValueOf convert between values and pixels along a track that is
 * inset by ThumbHalf at each end. A left press picks a thumb and stores it in _dragging; later
 * moves update that thumb, and the release clears it. MoveThumb writes the fields directly and
 * raises the matching event. The LeftVal and RightVal setters only store the value and repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// A threshold slider from 0 to 1 with a left thumb and, while TwoButtons is set, a right
    /// thumb. A press moves the nearest shown thumb to the mouse and drags it; only the user's
    /// moves raise LeftChanged and RightChanged.
    /// </summary>
    public class CustomTrackBar : UserControl
    {
        public delegate void ChangedEventHandler(float value);

        public event ChangedEventHandler LeftChanged;
        public event ChangedEventHandler RightChanged;

        public CustomTrackBar()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.ResizeRedraw = true;
        }

        public float LeftVal
        {
            get
            {
                return _leftVal;
            }
            set
            {
                // No event is raised here, so code that sets a value does not hear its own change
                // back.
                if (_leftVal != value)
                {
                    _leftVal = value;
                    this.Invalidate();
                }
            }
        }

        public float RightVal
        {
            get
            {
                return _rightVal;
            }
            set
            {
                if (_rightVal != value)
                {
                    _rightVal = value;
                    this.Invalidate();
                }
            }
        }

        public bool TwoButtons
        {
            get
            {
                return _twoButtons;
            }
            set
            {
                if (_twoButtons != value)
                {
                    _twoButtons = value;
                    // If the right thumb is hidden in the middle of a drag, the drag ends, so
                    // later mouse moves cannot change a thumb that is not shown.
                    if (!value && _dragging == Thumb.Right)
                    {
                        _dragging = Thumb.None;
                    }
                    this.Invalidate();
                }
            }
        }

        // half the thumb width: the track runs from this margin to the width less it
        private float ThumbHalf
        {
            // 30 % of the height with a floor of 3. The designer height of 22 gives 6.6.
            get { return Math.Max(3f, 0.3f * this.ClientSize.Height); }
        }

        private float XOf(float value)
        {
            // Maps 0 to ThumbHalf and 1 to Width - ThumbHalf, so a thumb at either end still fits
            // inside. With a width of 290 and ThumbHalf 6.6, 0.5 maps to 6.6 + 0.5 * 276.8 = 145.
            return ThumbHalf + value * (this.ClientSize.Width - 2 * ThumbHalf);
        }

        private float ValueOf(int x)
        {
            // The floor of 1 stops a division by zero, and a negative scale, when the control is
            // narrower than two thumbs.
            float width = Math.Max(1f, this.ClientSize.Width - 2 * ThumbHalf);
            // Clamping means a drag past either end pins the thumb at 0 or 1; for example x = 0
            // gives a negative ratio and returns 0.
            return Math.Min(Math.Max((x - ThumbHalf) / width, 0f), 1f);
        }

        private void CustomTrackBar_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            float h = this.ClientSize.Height;
            using (Pen track = new Pen(Color.DarkGray, 2))
            {
                // The track runs at 35 % of the height, above the thumbs' 45 % shoulders, so each
                // arrow's tip reaches over it.
                e.Graphics.DrawLine(track, ThumbHalf, 0.35f * h, this.ClientSize.Width - ThumbHalf, 0.35f * h);
            }
            if (_twoButtons)
            {
                // The right thumb is drawn first, so the left thumb stays on top where the two
                // overlap.
                DrawThumb(e.Graphics, XOf(_rightVal), _dragging == Thumb.Right ? _rightDragColor : _rightColor);
            }
            DrawThumb(e.Graphics, XOf(_leftVal), _dragging == Thumb.Left ? _leftDragColor : _leftColor);
        }

        // an arrow pointing up to the bar above the slider
        private void DrawThumb(Graphics g, float x, Color c)
        {
            float half = ThumbHalf;
            float h = this.ClientSize.Height - 1;
            // A pentagon: its tip at the top at x, shoulders at 45 % of the height, and a body
            // that is 2 * ThumbHalf wide down to the bottom.
            PointF[] points = new[]
            {
                new PointF(x, 0),
                new PointF(x + half, 0.45f * h),
                new PointF(x + half, h),
                new PointF(x - half, h),
                new PointF(x - half, 0.45f * h)
            };
            using (SolidBrush b = new SolidBrush(c))
            {
                g.FillPolygon(b, points);
            }
        }

        private void CustomTrackBar_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            float value = ValueOf(e.X);
            // The nearer thumb wins, and a tie goes to the left one. With left at 0.2 and right at
            // 0.6, a press at 0.4 takes the left thumb and a press at 0.5 takes the right one. No
            // order is kept between the two, so either thumb can pass the other.
            if (_twoButtons && Math.Abs(value - _rightVal) < Math.Abs(value - _leftVal))
            {
                _dragging = Thumb.Right;
            }
            else
            {
                _dragging = Thumb.Left;
            }
            // The chosen thumb jumps to the press point at once and raises its event before any
            // drag.
            MoveThumb(value);
        }

        private void CustomTrackBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging != Thumb.None)
            {
                MoveThumb(ValueOf(e.X));
            }
        }

        private void CustomTrackBar_MouseUp(object sender, MouseEventArgs e)
        {
            // Repaints so the thumb returns from its dragging colour to its normal one.
            _dragging = Thumb.None;
            this.Invalidate();
        }

        private void MoveThumb(float value)
        {
            // The fields are set directly rather than through the properties, and the event fires
            // on every move, even when the value has not changed.
            if (_dragging == Thumb.Left)
            {
                _leftVal = value;
                if (LeftChanged != null)
                {
                    LeftChanged(value);
                }
            }
            else if (_dragging == Thumb.Right)
            {
                _rightVal = value;
                if (RightChanged != null)
                {
                    RightChanged(value);
                }
            }
            this.Invalidate();
        }

        private enum Thumb { None, Left, Right }

        private static Color _leftColor = Color.FromArgb(0, 120, 215);
        /// <summary>
        /// Darker shades mark the thumb that is being dragged.
        /// </summary>
        private static Color _leftDragColor = Color.FromArgb(0, 80, 160);
        private static Color _rightColor = Color.DarkViolet;
        private static Color _rightDragColor = Color.Indigo;

        private float _leftVal;
        private float _rightVal;
        private bool _twoButtons;
        private Thumb _dragging = Thumb.None;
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
            // CustomTrackBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Name = "CustomTrackBar";
            this.Size = new System.Drawing.Size(290, 22);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CustomTrackBar_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CustomTrackBar_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CustomTrackBar_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CustomTrackBar_MouseUp);
            this.ResumeLayout(false);

        }
    }
}
