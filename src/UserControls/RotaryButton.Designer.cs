namespace UserControls
{
    partial class RotaryButton
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label1;

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(60, 75);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "label1";
            this.label1.DoubleClick += new System.EventHandler(this.pictureBox2_DoubleClick);
            // 
            // RotaryButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Name = "RotaryButton";
            this.Size = new System.Drawing.Size(159, 160);
            this.Load += new System.EventHandler(this.RotaryButton_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.RotaryButton_Paint);
            this.DoubleClick += new System.EventHandler(this.pictureBox2_DoubleClick);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.RotaryButton_MouseDoubleClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.RotaryButton_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.RotaryButton_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.RotaryButton_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
