namespace UserControls
{
    partial class CogWheelButton
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CogWheelButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "CogWheelButton";
            this.Size = new System.Drawing.Size(100, 100);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CogWheelButton_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CogWheelButton_MouseDown);
            this.MouseEnter += new System.EventHandler(this.pictureBox1_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CogWheelButton_MouseUp);
            this.Resize += new System.EventHandler(this.CogWheelButton_Resize);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
