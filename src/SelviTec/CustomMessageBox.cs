/*
 * Shows a text above a row of buttons in a fixed-size dialog. Each button carries a DialogResult,
 * so when the box is shown with ShowDialog, a click closes it and hands that result to the caller.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelviTec
{
    /// <summary>
    /// A message box whose buttons set its DialogResult (Downloader asks with it before an update).
    /// </summary>
    public class CustomMessageBox : Form
    {
        /// <summary>
        /// The constructor adds buttons only for YesNo.
        /// </summary>
        public enum SelectionType { YesNo }

        public CustomMessageBox(string title, string text, SelectionType type)
        {
            this.Text = title;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(300, 90);
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(12, 12);
            label.Size = new Size(276, 36);
            this.Controls.Add(label);
            if (type == SelectionType.YesNo)
            {
                AddButton("Yes", DialogResult.Yes, 132);
                AddButton("No", DialogResult.No, 213);
            }
        }

        /// <summary>
        /// All buttons share the row at y 56 of the 300 by 90 client area. Yes at x 132 and No at x
        /// 213 leave 6 pixels between the two 75-wide buttons.
        /// </summary>
        private void AddButton(string text, DialogResult result, int x)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button();
            button.Text = text;
            button.DialogResult = result;
            button.Location = new Point(x, 56);
            button.Size = new Size(75, 23);
            this.Controls.Add(button);
        }
    }
}
