/*
 * Draws a round toggle button: a coloured ring with a vertical bar through a gap at its top. It is
 * green when on and red when off, and lighter while the pointer is over it. The mouse enter, leave
 * and click handlers change the hover and on flags and then invalidate. The Paint handler then
 * picks the colour, and Draw renders the shape from the lineWidth and gap fields that the Resize
 * handler keeps in step with the size.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System;
using UserControls;

namespace UserControls
{
    public class OnOffButton : UserControl
    {
        public OnOffButton()
        {
            InitializeComponent();
            // Double buffering keeps the repaints on hover and click from flickering.
            this.DoubleBuffered = true;
        }

        public bool IsOn
        {
            get
            {
                return isOn;
            }
            set
            {
                isOn = value;
                this.Invalidate();
            }
        }

        private void OnOffButton_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.Clear(this.BackColor);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            if (isOn)
            {
                if (mouseover)
                {
                    Draw(e, _mouseoverGreen);
                }
                else
                {
                    Draw(e, Color.DarkGreen);
                }
            }
            else
            {
                if (mouseover)
                {
                    Draw(e, Color.Red);
                }
                else
                {
                    Draw(e, Color.DarkRed);
                }
            }            
        }

        /// <summary>
        /// Fills the outer ellipse in c, then fills a smaller ellipse in the back colour, inset by
        /// lineWidth, to leave a ring. A thick back-colour line cuts a gap in the top of the ring,
        /// and a thinner line in c, lineWidth wide, is drawn in that gap down to 60% of the height.
        /// </summary>
        private void Draw(PaintEventArgs e, Color c)
        {
            float height = this.Size.Height - 0.5f;
            float width = this.Size.Width - 0.5f;
            using (SolidBrush redBrush = new SolidBrush(c))
            {
                e.Graphics.FillEllipse(redBrush, 0, gap, width, height - gap);
                redBrush.Color = this.BackColor;
                e.Graphics.FillEllipse(redBrush, lineWidth, gap + lineWidth, width - 2 * lineWidth, height - gap - 2 * lineWidth);
                redBrush.Color = c;
                // The clearing pen is wider than the bar, at least lineWidth + 2, so a margin of
                // background stays on each side of the bar.
                using (Pen blackPen = new Pen(this.BackColor, Math.Max(lineWidth * 2, lineWidth + 2)))
                {
                    e.Graphics.DrawLine(blackPen, width / 2, 0, width / 2, height / 2);
                    blackPen.Brush = redBrush;
                    blackPen.Width = lineWidth;
                    e.Graphics.DrawLine(blackPen, width / 2, 0, width / 2, 0.6f * height);
                }
            }
        }

        private void OnOffButton_Resize(object sender, EventArgs e)
        {
            // Example: a 40 by 40 control gets lineWidth = max(2, 6) = 6 and gap = 5. Below 14
            // pixels the stroke stays at 2.
            lineWidth = Math.Max(2, 0.15f * Math.Min(this.Size.Width, this.Size.Height));
            gap = this.Size.Height / 8f;
        }

        private void OnOffButton_MouseEnter(object sender, EventArgs e)
        {
            mouseover = true;
            this.Invalidate();
        }

        private void OnOffButton_MouseLeave(object sender, EventArgs e)
        {
            mouseover = false;
            this.Invalidate();
        }

        private void OnOffButton_MouseClick(object sender, MouseEventArgs e)
        {
            // Toggles the field directly, not through IsOn, and raises no event of its own.
            isOn = !isOn;
            this.Invalidate();
        }

        // the lighter green used on mouseover
        private static Color _mouseoverGreen = Color.FromArgb(
            Math.Min(255, Color.DarkGreen.R + 30),
            Math.Min(255, Color.DarkGreen.G + 30),
            Math.Min(255, Color.DarkGreen.B + 30));

        private bool mouseover;
        private IContainer components;
        private float gap = 2;
        private float lineWidth = 2;
        private bool isOn = true;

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
            // OnOffButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "OnOffButton";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnOffButton_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnOffButton_MouseClick);
            this.MouseEnter += new System.EventHandler(this.OnOffButton_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.OnOffButton_MouseLeave);
            this.Resize += new System.EventHandler(this.OnOffButton_Resize);
            this.ResumeLayout(false);

        }
    }
}
