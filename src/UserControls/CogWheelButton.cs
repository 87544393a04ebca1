using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace UserControls
{
    public partial class CogWheelButton : UserControl
    {
        // mouse events
        private bool mouseover;
        private bool mousedown;


        /// <summary>
        /// Default Konstruktor
        /// </summary>
        public CogWheelButton()
        {
            InitializeComponent();
            // DoubleBuffered reduziert das flackern (zumindest nimmer wahrnehmbar)
            this.DoubleBuffered = true;
        }

        /// <summary>
        /// Eventhandler für die Größenänderungen, muss nicht unbedingt hier liegen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CogWheelButton_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Wrench-Zeichmethode, zeichnet einen best. Größen- und farbunabhängigen einfachen Schlüssel
        /// </summary>
        /// <param name="e"></param>
        /// <param name="back"></param>
        private void DrawWrench(PaintEventArgs e, Color back)
        {
            // Hintergrund festlegen
            e.Graphics.Clear(back);
            // Antialiasing
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Breite und Höhe best.
            int height = this.Size.Height - 1;
            int width = this.Size.Width - 1;
            // Drawpoint1 - linker unterer Punkt (Schlüssel)
            e.Graphics.FillEllipse(System.Drawing.Brushes.Black
            , 0 * width
            , 0.8f * height
            , 0.2f * width
            , 0.2f * height);

            using (Pen penStuff = new Pen(Color.Black, 0.2f * Math.Min(width,height)))
            {
                // Verbindungslinie zwischen Aufgliederung und Schlüssel
                e.Graphics.DrawLine(penStuff
                , 0.1f * width
                , 0.9f * height
                , 0.85f * width
                , 0.15f * height);

                // Drawpoint2 - Kreis der "Öffnung", kleinen Schlüssel muss auch drübergemalt werden, dafür Hintergrund als Farbe
                e.Graphics.FillEllipse(System.Drawing.Brushes.Black
                , 0.5f * width
                , 0.0f * height
                , 0.5f * width
                , 0.5f * height);

                // kleiner Schlüssel im Kreis, Color zum malen und Brushes vom Hintergrund
                penStuff.Color = back;
                e.Graphics.DrawLine(penStuff
                , width
                , 0.1f * height
                , 0.7f * width
                , 0.3f * height);
            }

        }
        /// <summary>
        /// MouseClick-Eventhandler: Auslösung des UserControl-Clicks für benutzung durch die Hauptanwendung.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            // Auslösung des UserControl-Click-Events
            this.OnMouseClick(e);
        }

        /// <summary>
        /// MouseEnter-Eventhandler: setzt mouseover auf true, inititiert Neuzeichnung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pictureBox1_MouseEnter(object sender, EventArgs e)
        {
            mouseover = true;
            this.Invalidate();
        }

        /// <summary>
        /// MouseLeav-Eventhandler: setzt mouseover auf false, inititiert Neuzeichnung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            mouseover = false;
            this.Invalidate();
        }

        /// <summary>
        /// Paint-Eventhandler: zeichnet "unter" mouseover und mousedown Bedingungen in den entsprechenden Farben den Schlüssel in das vollflächig gemalte UserControl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CogWheelButton_Paint(object sender, PaintEventArgs e)
        {
            if (mouseover)
            {
                if (mousedown)
                {
                    DrawWrench(e, Color.Gray);
                }
                else
                {
                    DrawWrench(e, Color.LightGray);
                }
            }
            else
            {
                DrawWrench(e, this.Parent.BackColor);
            }


        }

        /// <summary>
        /// MouseDown-Eventhandler: setzt mousedown auf true (Aussehen "verwirklichung"), inititiert Neuzeichnung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CogWheelButton_MouseDown(object sender, MouseEventArgs e)
        {
            mousedown = true;
            this.Invalidate();
        }

        /// <summary>
        /// MouseUp-Eventhandler: setzt mousedown auf false (Aussehen "nicht mehr gedrückt"), inititiert Neuzeichnung
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CogWheelButton_MouseUp(object sender, MouseEventArgs e)
        {
            mousedown = false;
            this.Invalidate();
        }
    }
}
