using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace UserControls
{
    public partial class CoefficientBar : UserControl
    {
        // Custom Eventhandler
        public delegate void ChangedEventHandler(object sender, float value);
        public event ChangedEventHandler Changed;

        private float _value;
        private bool dragging;

        public float Value
        {
            get
            {
                return _value;
            }
            // Set setzt den Wert ohne besondere Sperre
            set
            {
                _value = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Default-Konstruktor
        /// </summary>
        public CoefficientBar()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            Value = 0;
        }

        /// <summary>
        /// Paint-Eventhandler, malt das Control "hohl", Wert per Linie und Marker auf dem Bar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoefficientBar_Paint(object sender, PaintEventArgs e)
        {
            // Antialiasing
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Hintergrund übernehmen
            e.Graphics.Clear(this.Parent.BackColor);

            float w = this.ClientSize.Width - 1;
            float h = this.ClientSize.Height - 1;

            e.Graphics.DrawLine(System.Drawing.Pens.Black, 0, 0.5f * h, w, 0.5f * h);

            float drawpoint = ((-Value + 1) * h) / 2;
            e.Graphics.DrawLine(System.Drawing.Pens.Black, 0.5f * w, 0.5f * h, 0.5f * w, drawpoint);
            e.Graphics.FillEllipse(System.Drawing.Brushes.Black, (w / 2) - (Math.Min(w, 20) / 2), drawpoint * (h - Math.Min(w, 20)) / h, Math.Min(w, 20), Math.Min(w, 20));

        }

        /// <summary>
        /// MouseDown-Eventhandler, bindet den Wert und das Control an die Maus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoefficientBar_MouseDown(object sender, MouseEventArgs e)
        {
            dragging = true;
        }

        /// <summary>
        /// MouseMove-Eventhandler, aktualisiert "dragging" Marker sobald die Maus bewegt wurde und noch im Control ist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoefficientBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                // dragging = Position auf "Leinwand", zur Darstellung muss moved auf [-1,1] beschnitten werden => Min/Max
                Value = Math.Max(Math.Min((-((2f * e.Y) / this.ClientSize.Height - 1)),1),-1);
                // nur wenn existent den EventHandler ausführen
                if (Changed != null)
                    Changed(this, Value);
                // neu malen
                this.Invalidate();
            }
            // wenn die Maus das Control verlässt dragging abstellen
            if (!this.ClientRectangle.Contains(this.PointToClient(Cursor.Position)))
            {
                this.dragging = false;
                this.Capture = false;
            }

        }

        /// <summary>
        /// MouseUp-Eventhandler, stellt "dragging"-Marker ab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoefficientBar_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        /// <summary>
        /// MouseClick-Eventhandler, setzt Control und Wert an die angeklickte Stelle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoefficientBar_MouseClick(object sender, MouseEventArgs e)
        {
            Value = Math.Max(Math.Min((-((2f * e.Y) / this.ClientSize.Height - 1)), 1), -1);
            // nur wenn existent den EventHandler ausführen
            if (Changed != null)
                Changed(this, Value);
            // neu malen
            this.Invalidate();
        }
        /// <summary>
        /// Load-EventHandler, nicht zu Implementieren (da wird ausversehen im Designer auf den EventHandler gedoppelclickert ist aber sonst nicht nötig)
        /// </summary>
        private void CoefficientBar_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// MouseLeave-Eventhandler setzt Control und "dragging"-Marker ab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoefficientBar_MouseLeave(object sender, EventArgs e)
        {
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dragging = false;
        }
        /// <summary>
        /// MouseEnter-EventHandler zeigt Control Grenzen und setzt, falls es noch gedrückt sein sollte "dragging"-Marker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CoefficientBar_MouseEnter(object sender, EventArgs e)
        {
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // einfacher Beginn eines Drags, wenn der Mausknopf noch gedrückt ist.
            if (Control.MouseButtons == System.Windows.Forms.MouseButtons.Left)
                dragging = true;
        }
    }
}
