using System.Windows.Forms;

namespace UserControls
{
    /// <summary>
    /// A TrackBar that is not selectable and ignores the focus message, so it neither takes the
    /// keyboard from its form nor draws a focus rectangle.
    /// </summary>
    public class NoFocusTrackBar : TrackBar
    {
        private const int WM_SETFOCUS = 0x0007;

        public NoFocusTrackBar()
        {
            this.SetStyle(ControlStyles.Selectable, false);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SETFOCUS)
            {
                return;
            }
            base.WndProc(ref m);
        }
    }
}
