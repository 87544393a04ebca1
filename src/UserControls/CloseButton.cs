/*
 * Paints a cross centred in the control. It fills the whole client area red while the mouse is
 * over it, and a darker red while a button is pressed. The mouse handlers only set the mouseover
 * and mousedown flags and call Invalidate, and the paint handler reads those flags. The control
 * raises no events of its own.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// A small drawn cross; the owner listens to its Click or MouseClick.
    /// </summary>
    public class CloseButton : UserControl
    {
        public CloseButton()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
        }

        private void CloseButton_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            Color cross = Color.DimGray;
            if (mouseover)
            {
                using (SolidBrush b = new SolidBrush(mousedown ? Color.DarkRed : Color.Red))
                {
                    e.Graphics.FillRectangle(b, this.ClientRectangle);
                }
                cross = Color.White;
            }

            // The cross is sized from the shorter side, so it stays square. For the designer size
            // of 20 x 18: size is 18, the line width is 2.16, half is 4.5 and the centre is (10,
            // 9). One stroke then runs from (5.5, 4.5) to (14.5, 13.5).
            float size = Math.Min(this.ClientSize.Width, this.ClientSize.Height);
            // The stroke is 12 % of the size but never thinner than 1.5 pixels, so it stays
            // visible on tiny buttons.
            float lineWidth = Math.Max(1.5f, 0.12f * size);
            float half = 0.25f * size;
            float cx = this.ClientSize.Width / 2f;
            float cy = this.ClientSize.Height / 2f;
            using (Pen p = new Pen(cross, lineWidth))
            {
                e.Graphics.DrawLine(p, cx - half, cy - half, cx + half, cy + half);
                e.Graphics.DrawLine(p, cx - half, cy + half, cx + half, cy - half);
            }
        }

        private void CloseButton_MouseEnter(object sender, EventArgs e)
        {
            mouseover = true;
            this.Invalidate();
        }

        private void CloseButton_MouseLeave(object sender, EventArgs e)
        {
            mouseover = false;
            // Both flags are cleared, so the next time the mouse enters the control it is drawn
            // unpressed.
            mousedown = false;
            this.Invalidate();
        }

        private void CloseButton_MouseDown(object sender, MouseEventArgs e)
        {
            mousedown = true;
            this.Invalidate();
        }

        private void CloseButton_MouseUp(object sender, MouseEventArgs e)
        {
            mousedown = false;
            this.Invalidate();
        }

        private bool mouseover;
        private bool mousedown;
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
            // CloseButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CloseButton";
            this.Size = new System.Drawing.Size(20, 18);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CloseButton_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CloseButton_MouseDown);
            this.MouseEnter += new System.EventHandler(this.CloseButton_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.CloseButton_MouseLeave);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CloseButton_MouseUp);
            this.ResumeLayout(false);

        }
    }
}
