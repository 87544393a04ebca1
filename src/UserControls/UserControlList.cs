/*
 * Lays out a vertical stack of user controls inside panel1, with its own scroll bar in place of
 * panel scrolling. _controlList holds the controls in the same order as panel1.Controls. Controls
 * are placed at x = 3 with 3 px gaps and are shifted up by a pixel offset taken from the scroll
 * bar value. CheckControls recomputes the total height, shows or hides the scroll bar, resizes the
 * panel and the controls, and then repositions them. UI work goes through InvokeAction, so callers
 * may be on other threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace UserControls
{
    public partial class UserControlList : UserControl
    {
        public UserControlList()
        {
            InitializeComponent();
            vScrollBar1.Visible = false;
            // until the list is shown its scroll bar reads as hidden: lay out again what was added before
            VisibleChanged += (s, e) => CheckControls();
        }

        public bool ScrollBarVisible
        {
            get
            {
                return vScrollBar1.Visible;
            }
            set
            {
                vScrollBar1.Visible = value;
            }
        }

        public int PanelHeight { get { return panel1.Height; } }
        public int PanelWidth { get { return panel1.Width; } }

        public void AddControl(UserControl c)
        {
            // 8 px narrower than the panel; ControlWidthCheck applies the same rule on later
            // resizes.
            c.Width = PanelWidth - 8;
            _controlList.Add(c);
            panel1.Controls.Add(c);
            CheckControls();
        }

        void C_SizeChanged(object sender, EventArgs e)
        {
            CheckControls();
        }

        int offset;

        /// <summary>
        /// Re-entrancy guard. A CheckControls call made while one is already running is skipped,
        /// not queued.
        /// </summary>
        bool _working;
        int totalHeight;

        public void CheckControls()
        {
            if (!_working)
            {
                _working = true;

                // The heights plus one 3 px gap above each control and one below the last. For two
                // 80 px rows that is 160 + 9 = 169.
                totalHeight = _controlList.Sum(a => a.Size.Height) + ((_controlList.Count + 1) * 3);

                CheckScrollBarVisibility();
                CheckControlWidth();
                SetControlLocations();
                _working = false;
            }
        }

        internal void SetControlLocations()
        {
            InvokeAction(new Action(() =>
            {
                ControlLocations();
            }));
        }

        void ControlLocations()
        {
            int newLocation;
            // Walks panel1.Controls rather than _controlList. Only the first control uses the
            // offset, and each later one is stacked below its predecessor.
            for (int i = 0; i < panel1.Controls.Count; i++)
            {
                newLocation = (-offset) + 3;
                if (i > 0)
                {
                    newLocation = panel1.Controls[i - 1].Location.Y + panel1.Controls[i - 1].Height + 3;
                }
                panel1.Controls[i].Location = new Point(3, newLocation);
            }
        }

        public void RemoveControl(UserControl c)
        {
            // The list changes on the calling thread, while the panel changes on the UI thread.
            _controlList.Remove(c);
            InvokeAction(new Action(() =>
            {
                panel1.Controls.Remove(c);
            }));
            CheckControls();
        }

        public void Clear()
        {
            _controlList.Clear();
            InvokeAction(new Action(() =>
            {
                panel1.Controls.Clear();
            }));
            CheckControls();
        }

        public List<UserControl> _controlList = new List<UserControl>();

        /// <summary>
        /// The panel is sized before the check so that PanelHeight is current. It is sized again
        /// afterwards because the panel's width depends on whether the scroll bar is now shown.
        /// </summary>
        public void CheckScrollBarVisibility()
        {
            PanelSizeCheck();
            InvokeAction(new Action(() =>
            {
                ScrollBarVisibility();
            }));
            PanelSizeCheck();
        }

        void ScrollBarVisibility()
        {
            if ((totalHeight - PanelHeight) > 0)
            {
                ScrollBarVisible = true;
            }
            else
            {
                ScrollBarVisible = false;
                // Resetting to 0 raises ValueChanged when the value was nonzero, which clears the
                // offset and relays out the controls.
                vScrollBar1.Value = 0;
            }
        }

        public void CheckControlWidth()
        {
            InvokeAction(new Action(() =>
            {
                ControlWidthCheck();
            }));

        }

        void ControlWidthCheck()
        {
            for (int i = 0; i < _controlList.Count; i++)
            {
                if (_controlList[i].Width != PanelWidth - 8)
                {
                    _controlList[i].Width = PanelWidth - 8;
                }
            }
        }

        private void vScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            SetOffset();
            SetControlLocations();
        }

        void SetOffset()
        {
            int totalControlHeight = totalHeight - PanelHeight;
            if (totalControlHeight > 0)
            {
                // Maps the largest value a user can scroll to, Maximum − LargeChange + 1, onto the
                // full overflow. With the default 100 and 10, the denominator is 91. An overflow
                // of 51 px at Value 45 gives 51 × 45 / 91 = 25 px.
                offset = (int)(((double)totalControlHeight * ((double)vScrollBar1.Value) / (double)(vScrollBar1.Maximum - (vScrollBar1.LargeChange - 1))));
            }
            else
            {
                offset = 0;
            }
        }

        /// <summary>
        /// Sent with false, this stops a window from repainting. Sent with true, it lets repainting
        /// resume. SuspendDrawing and ResumeDrawing must be used in pairs.
        /// </summary>
        private const int WM_SETREDRAW = 11;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

        public static void SuspendDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(Control parent)
        {
            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            try
            {
                parent.Refresh();
            }
            catch (ArgumentException)
            {

            }
        }

        private void UserControlList_Resize(object sender, EventArgs e)
        {
            // A new height changes the overflow, so the offset is recomputed before the relayout.
            SetOffset();
            CheckControls();
        }

        void PanelSizeCheck()
        {
            // The panel keeps a 4 px margin in height. When the scroll bar is visible, the panel
            // ends 4 px left of it. Otherwise the panel spans the client width minus 6 px.
            panel1.Height = this.Height - 4;
            vScrollBar1.SetBounds(this.ClientRectangle.Width - vScrollBar1.Width - 2, panel1.Top, vScrollBar1.Width, panel1.Height);

            if (vScrollBar1.Visible)
            {
                if (panel1.Width != vScrollBar1.Left - 4)
                {
                    panel1.Width = vScrollBar1.Left - 4;
                }
            }
            else
            {
                if (panel1.Width != this.ClientRectangle.Width - 6)
                {
                    panel1.Width = this.ClientRectangle.Width - 6;
                }
            }

        }

        void InvokeAction(Action a)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(a);
            }
            else
            {
                a();
            }
        }
    }
}
