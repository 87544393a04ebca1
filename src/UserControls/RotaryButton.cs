/*
 * A circular knob control holding an integer value from 0 to MaxValue, set by dragging the mouse
 * up or down. It draws a grey track arc, a blue filled arc and a dot at the current angle. Mouse
 * handlers on the control and on its centred label feed one drag state (_dragging, _origin,
 * _originalValue), which UpDownControl turns into _value; CalculateAngle then maps _value to
 * _angle, which the paint code reads. Each drag step raises Changed and rewrites the label as a
 * percentage, and a double-click restores the value last assigned through Value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Runtime.InteropServices;

namespace UserControls
{
    public partial class RotaryButton : UserControl
    {
        /// <summary>
        /// Set by a left-button press and cleared by its release; CalculateAndDraw does nothing
        /// while it is false.
        /// </summary>
        private bool _dragging = false;
        /// <summary>
        /// Knob angle in degrees, kept between 45 (value 0) and 315 (MaxValue); DrawBitmap reads it
        /// for both the arc sweep and the dot position.
        /// </summary>
        private double _angle = 0;
        private int _minValue = 0;
        /// <summary>
        /// Client-space mouse position and value captured when a drag starts; every move is
        /// measured against these rather than against the previous move.
        /// </summary>
        private Point _origin;
        private int _originalValue = 0;
        /// <summary>
        /// Static, so these fill colors are shared by every RotaryButton, and each constructor
        /// resets them to the same blue and grey.
        /// </summary>
        public static Color _circle;
        public static Color _circleBack;
        /// <summary>
        /// Windows message that turns a window's redrawing off (wParam false) or on (wParam true);
        /// used by SuspendDrawing and ResumeDrawing.
        /// </summary>
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam,
                                             int lParam);

        /// <summary>
        /// Static and public, so changing it rescales every knob; it must stay above zero because
        /// percentages and angles divide by it.
        /// </summary>
        public static int MaxValue = 1000;

        /// <summary>
        /// Delivers the raw value, from 0 to MaxValue, not the percentage shown in the label.
        /// </summary>
        public delegate void ChangedEventHandler(object sender, int value);

        public event ChangedEventHandler Changed;
        /// <summary>
        /// _value is the live value; _setValue is the last value assigned through the Value
        /// property and is what a double-click restores.
        /// </summary>
        int _value = 500;
        int _setValue = 500;
        public RotaryButton()
        {
            InitializeComponent();
            RotaryButton._circle = Color.FromArgb(0, 120, 215);
            RotaryButton._circleBack = Color.FromArgb(200, 200, 200);

            this.Resize += new EventHandler(RotaryButton_Resize);
            // The label sits over the centre of the knob, so its mouse events are forwarded to the
            // control's own handlers; otherwise a press that lands on the label would never start
            // a drag.
            this.label1.MouseDown += new MouseEventHandler(label1_MouseDown);
            this.label1.MouseMove += new MouseEventHandler(label1_MouseMove);
            this.label1.MouseUp += new MouseEventHandler(label1_MouseUp);
            this.EnabledChanged += RotaryButton_EnabledChanged;

            // Paints into an off-screen buffer first, which keeps the knob from flickering under
            // the repeated repaints during a drag.
            this.DoubleBuffered = true;
        }

        private void RotaryButton_EnabledChanged(object sender, EventArgs e)
        {
            Draw();
        }

        private void label1_MouseUp(object sender, MouseEventArgs e)
        {
            RotaryButton_MouseUp(sender, e);
        }

        private void label1_MouseMove(object sender, MouseEventArgs e)
        {
            RotaryButton_MouseMove(sender, e);
        }

        private void label1_MouseDown(object sender, MouseEventArgs e)
        {
            RotaryButton_MouseDown(sender, e);
        }

        public int Value
        {
            get { return _value; }
            // Setting moves the knob at once and also makes the new value the double-click reset
            // point; no Changed event is raised for it.
            set
            {
                _value = value;
                _setValue = value;
                CalculateAngle();
                Draw();
            }
        }

        private void RotaryButton_Resize(object sender, EventArgs e)
        {
            label1.Location = new Point(Width / 2 - label1.Width / 2, Height / 2 - label1.Height / 2);
            // Hides the label when the control's area drops below 1000 square pixels: 30 by 30
            // (900) hides it, while 32 by 32 (1024) shows it.
            if (Height * Width < 1000)
            {
                label1.Visible = false;
            }
            else
            {
                label1.Visible = true;
            }
        }

        private void RotaryButton_Load(object sender, EventArgs e)
        {
            BackColor = Color.Transparent;
            label1.BackColor = Color.Transparent;
            // Shows the value as an integer percentage of MaxValue: 500 of 1000 gives 50, and 999
            // gives 99 because the integer division truncates.
            label1.Text = (100 * _value / MaxValue).ToString();
            label1.Location = new Point(Width / 2 - label1.Width / 2, Height / 2 - label1.Height / 2);
        }

        private void Calculate()
        {
            _angle = angleBetweenPoints(new Point(Width / 2, Height / 2), this.PointToClient(MousePosition)) + 180;
            if (_angle >= 45 && _angle <= 315)
            {
                _value = (int)(MaxValue * (_angle - 45) / 270);
            }
            else if (_angle <= 45)
            {
                _angle = 45;
                _value = _minValue;
            }
            else if (_angle > 315)
            {
                _angle = 315;
                _value = MaxValue;
            }
        }

        private void CalculateAngle()
        {
            // Linear map of 0..MaxValue onto a 270-degree sweep starting at 45. With MaxValue
            // 1000, value 500 gives 45 + 135 = 180 and value 1000 gives 315. The 270.0 keeps the
            // division in floating point.
            _angle = 45 + _value * 270.0 / MaxValue;
        }

        private void UpDownControl()
        {
            // Uses the cursor position rather than event arguments, so the result is the same
            // whether the event came from the control or from the forwarded label events.
            var position = this.PointToClient(MousePosition);
            // Upward movement counts as positive because screen Y grows downward. Each pixel is
            // worth 5 units, so with MaxValue 1000 a 200-pixel drag spans the full range. Starting
            // at 500, moving up 20 pixels gives 600, and the result is clamped to 0..MaxValue.
            var dif = _origin.Y - position.Y;
            _value = Math.Min(Math.Max(_originalValue + dif * 5, 0), MaxValue);
        }

        private void Draw()
        {
            // Refreshes the label and queues a repaint. The knob image is rebuilt in
            // RotaryButton_Paint from _angle, so callers must update _angle before calling this.
            label1.Text = (100 * _value / MaxValue).ToString();
            label1.Location = new Point(Width / 2 - label1.Width / 2, Height / 2 - label1.Height / 2);
            this.Invalidate();
        }

        private void CalculateAndDraw()
        {
            // The value is computed first and the angle from it, so Changed subscribers and the
            // next paint see the same value. Changed is raised on every move during a drag, even
            // when the clamped value has not changed.
            if (_dragging)
            {
                UpDownControl();
                CalculateAngle();
                if (Changed != null)
                {
                    Changed.Invoke(this, this.Value);
                }
                SetText((100 * _value / MaxValue).ToString());
            }
        }

        private void pictureBox2_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _dragging = true;
                _origin = this.PointToClient(MousePosition);
                _originalValue = _value;
            }
        }

        private void pictureBox2_MouseMove(object sender, MouseEventArgs e)
        {
            CalculateAndDraw();
        }

        private void pictureBox2_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _dragging = false;
            }
        }

        /// <summary>
        /// Wired to DoubleClick of both the control and its label; restores the value last assigned
        /// through Value and reports it through Changed.
        /// </summary>
        private void pictureBox2_DoubleClick(object sender, EventArgs e)
        {
            _value = _setValue;
            CalculateAngle();
            if (Changed != null)
            {
                Changed.Invoke(this, this.Value);
            }
            Draw();
        }

        private double angleBetweenPoints(Point a, Point b)
        {            
            Point k = new Point(b.X - a.X, b.Y - a.Y);
            k = new Point((int)(k.X * Math.Cos(Math.PI / 2) - k.Y * Math.Sin(Math.PI / 2)), (int)(k.X * Math.Sin(Math.PI / 2) + k.Y * Math.Cos(Math.PI / 2)));
            Point xAxis = new Point(1, 0);
            double theta = Math.Atan2(k.Y, k.X) - Math.Atan2(xAxis.Y, xAxis.X);
            return (360.0 * (theta / (Math.PI * 2)));
        }
        /// <summary>
        /// Re-centres using ClientRectangle after the text changes, since the auto-sized label's
        /// width follows its text.
        /// </summary>
        public void SetText(string txt)
        {
            label1.Text = txt;
            label1.Location = new Point(ClientRectangle.Width / 2 - label1.Width / 2, ClientRectangle.Height / 2 - label1.Height / 2);
        }

        /// <summary>
        /// Turns off redrawing of the given control's window. Pair each call with ResumeDrawing,
        /// which turns it back on.
        /// </summary>
        public static void SuspendDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            // Repaints the control and its children at once, since nothing was drawn while
            // redrawing was off.
            parent.Refresh();
        }

        private void RotaryButton_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // The knob is drawn at eight times the client size and scaled down with bicubic
            // interpolation, which smooths its edges; the bitmap is built anew and disposed on
            // each paint.
            using (Bitmap bm = DrawBitmap())
            {
                e.Graphics.DrawImage(bm, new RectangleF(0, 0, ClientRectangle.Width, ClientRectangle.Height));
            }
        }
        private Bitmap DrawBitmap()
        {
            // For the default 159 by 160 control this is a 1272 by 1280 bitmap.
            Bitmap bm = new Bitmap(ClientRectangle.Width * 8, ClientRectangle.Height * 8);
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Leaves a 6-pixel gap on the right and bottom at the enlarged scale.
                int width = bm.Width - 6;
                int height = bm.Height - 6;
                using (Brush b = new SolidBrush(RotaryButton._circleBack))
                {
                    // GDI+ angles run clockwise from the positive x axis. The track starts at 135
                    // degrees (lower left), sweeps 270 degrees over the top and ends at 45 degrees
                    // (lower right), leaving a gap at the bottom.
                    g.FillPie(b, new Rectangle(0, 0, width, height), 135, 270);
                }
                using (Brush b = new SolidBrush(RotaryButton._circle))
                {
                    // The sweep is _angle minus 45, so value 0 (angle 45) draws nothing. Value 500
                    // of 1000 (angle 180) fills half the track, ending at 135 + 135 = 270 degrees,
                    // straight up. The int cast drops the fraction.
                    g.FillPie(b, new Rectangle(0, 0, width, height), 135, (int)_angle - 45);
                    float knobWidth = 0.08f * width;
                    float knobPositionWidth = 0.39f * width;
                    float x1 = width / 2f;
                    float y1 = 0f;
                    float x2 = width / 2f;
                    float y2 = height;
                    // All sizes are fractions of the drawing width: the outer face is inset 5.5%
                    // on each side, the inner disk has a 39% radius and the marker dot an 8%
                    // diameter.
                    float margin = 0.055f;
                    // Lighter at the bottom and darker at the top; the inner disk below reverses
                    // this, which makes it look raised.
                    using (LinearGradientBrush lgb = new LinearGradientBrush(new PointF(x2, y2), new PointF(x1, y1), Color.FromArgb(200,200,200), Color.FromArgb(120,120,120)))
                    {
                        g.FillEllipse(lgb, new RectangleF(margin * width, margin * height, (1 - 2 * margin) * width, (1 - 2 * margin) * height));
                    }
                    using (LinearGradientBrush lgb = new LinearGradientBrush(new PointF(x1, y1), new PointF(x2, y2), Color.FromArgb(250,250,250), Color.FromArgb(150,150,150)))
                    {
                        g.FillEllipse(lgb, new RectangleF(width / 2 - knobPositionWidth, height / 2 - knobPositionWidth, 2 * knobPositionWidth, 2 * knobPositionWidth));                        
                    }
                    // Places the dot's centre on the inner disk's rim at _angle + 90 degrees, the
                    // same angle where the coloured arc ends (135 + _angle - 45). Subtracting half
                    // the dot width turns that centre into the ellipse's top-left corner. At angle
                    // 45 the dot sits at 135 degrees, the start of the track.
                    x1 = (float)(width / 2.0 + knobPositionWidth * Math.Cos((2 * Math.PI) * (_angle + 90) / 360) - knobWidth / 2);
                    y1 = (float)(height / 2.0 + knobPositionWidth * Math.Sin((2 * Math.PI) * (_angle + 90) / 360) - knobWidth / 2);
                    g.FillEllipse(b, x1, y1, knobWidth, knobWidth);
                }
            }
            // The caller owns the returned bitmap and must dispose it.
            return bm;
        }


        private void DrawArc(Graphics g, PointF center, double radius, double angle)
        {
            var points = new List<PointF>();
            double resolution = 360;
            for (int i = 0; i < resolution; i++)
            {
                points.Add(DistanceFromCenter(center, radius, i * 360 / resolution));
            }
            var pgb = new PathGradientBrush(points.ToArray());
            List<Color> Colors = new List<Color>();
            for (int i = 0; i < resolution; i++)
            {
                Colors.Add(ColorFromAngle(i * 360 / resolution, angle));
            }
            pgb.SurroundColors = Colors.ToArray();
            pgb.CenterColor = Color.Gray;
            g.FillEllipse(pgb, new RectangleF((float)(center.X - radius / 2), (float)(center.Y - radius / 2), (float)radius, (float)radius));
        }

        private PointF DistanceFromCenter(PointF center, double radius, double angle)
        {
            var ang = angle * Math.PI / 180;
            return new PointF((float)(center.X + radius * Math.Cos(ang)), (float)(center.Y + radius * Math.Sin(ang)));
        }
        private Color ColorFromAngle(double angle, double rotationAngle)
        {
            var ang = angle * Math.PI / 180;
            int col = (int)(70 + 160 * (Math.Cos((rotationAngle / -14) + ang * 4) + 1) / 2);
            return Color.FromArgb(50, col, col, col);
        }



        /// <summary>
        /// Also wired, through MouseDoubleClick, so a double-click on the control runs this as well
        /// as pictureBox2_DoubleClick. This one only queues a repaint and leaves the label text
        /// alone.
        /// </summary>
        private void RotaryButton_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            _value = _setValue;
            CalculateAngle();
            if (Changed != null)
            {
                Changed.Invoke(this, this.Value);
            }
            this.Invalidate();
        }

        private void RotaryButton_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a drag; the origin and starting value are captured so
            // UpDownControl can measure relative movement.
            if (e.Button == MouseButtons.Left)
            {
                _dragging = true;
                _origin = this.PointToClient(MousePosition);
                _originalValue = _value;
            }
        }

        private void RotaryButton_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _dragging = false;
                CalculateAndDraw();
                // Invalidate followed by Update paints the knob at once instead of waiting for the
                // message queue.
                this.Invalidate();
                this.Update();
            }
        }

        private void RotaryButton_MouseMove(object sender, MouseEventArgs e)
        {
            // Runs on every mouse move over the control or the label. CalculateAndDraw ignores
            // moves outside a drag, but the knob is still repainted synchronously each time.
            CalculateAndDraw();
            this.Invalidate();
            this.Update();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
