namespace UserControls
{
    partial class CoefficientBar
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
            // CoefficientBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CoefficientBar";
            this.Size = new System.Drawing.Size(20, 335);
            this.Load += new System.EventHandler(this.CoefficientBar_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CoefficientBar_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.CoefficientBar_MouseClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CoefficientBar_MouseDown);
            this.MouseEnter += new System.EventHandler(this.CoefficientBar_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.CoefficientBar_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CoefficientBar_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CoefficientBar_MouseUp);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
