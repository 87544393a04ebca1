namespace UserControls
{
    partial class Target
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label1;
        private PeakBar peakBar1;
        private PeakBar peakBar2;
        private System.Windows.Forms.TrackBar trackBar1;
        private CloseButton closeButton1;
        private PictureBoxWI pictureBoxWI1;
        private OnOffButton onOffButton1;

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
            this.label1 = new System.Windows.Forms.Label();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.onOffButton1 = new OnOffButton();
            this.pictureBoxWI1 = new PictureBoxWI();
            this.closeButton1 = new CloseButton();
            this.peakBar1 = new PeakBar();
            this.peakBar2 = new PeakBar();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWI1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(45, 7);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 17);
            this.label1.TabIndex = 1;
            this.label1.Text = "label1";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // trackBar1
            // 
            this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBar1.Location = new System.Drawing.Point(-5, 39);
            this.trackBar1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.trackBar1.Maximum = 1000;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(311, 56);
            this.trackBar1.TabIndex = 5;
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // 
            // onOffButton1
            // 
            this.onOffButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.onOffButton1.IsOn = true;
            this.onOffButton1.Location = new System.Drawing.Point(239, 5);
            this.onOffButton1.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.onOffButton1.Name = "onOffButton1";
            this.onOffButton1.Size = new System.Drawing.Size(20, 18);
            this.onOffButton1.TabIndex = 12;
            this.onOffButton1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.onOffButton1_MouseClick);
            // 
            // pictureBoxWI1
            // 
            this.pictureBoxWI1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
            this.pictureBoxWI1.Location = new System.Drawing.Point(11, 4);
            this.pictureBoxWI1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pictureBoxWI1.Name = "pictureBoxWI1";
            this.pictureBoxWI1.Size = new System.Drawing.Size(27, 25);
            this.pictureBoxWI1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxWI1.TabIndex = 11;
            this.pictureBoxWI1.TabStop = false;
            // 
            // closeButton1
            // 
            this.closeButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton1.BackColor = System.Drawing.Color.Transparent;
            this.closeButton1.Location = new System.Drawing.Point(269, 5);
            this.closeButton1.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.closeButton1.Name = "closeButton1";
            this.closeButton1.Size = new System.Drawing.Size(20, 18);
            this.closeButton1.TabIndex = 6;
            this.closeButton1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.closeButton1_MouseClick);
            // 
            // peakBar1
            // 
            this.peakBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.peakBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakBar1.Location = new System.Drawing.Point(11, 82);
            this.peakBar1.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.peakBar1.Max = -1F;
            this.peakBar1.Min = -1F;
            this.peakBar1.Name = "peakBar1";
            this.peakBar1.Size = new System.Drawing.Size(279, 16);
            this.peakBar1.TabIndex = 3;
            this.peakBar1.Type = PeakBar.BarType.Segments;
            // 
            // peakBar2
            // 
            this.peakBar2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.peakBar2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakBar2.Location = new System.Drawing.Point(11, 36);
            this.peakBar2.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.peakBar2.Max = -1F;
            this.peakBar2.Min = -1F;
            this.peakBar2.Name = "peakBar2";
            this.peakBar2.Size = new System.Drawing.Size(279, 16);
            this.peakBar2.TabIndex = 4;
            this.peakBar2.Type = PeakBar.BarType.Segments;
            // 
            // Target
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.onOffButton1);
            this.Controls.Add(this.pictureBoxWI1);
            this.Controls.Add(this.closeButton1);
            this.Controls.Add(this.peakBar1);
            this.Controls.Add(this.peakBar2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.trackBar1);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximumSize = new System.Drawing.Size(133331, 110);
            this.MinimumSize = new System.Drawing.Size(120, 110);
            this.Name = "Target";
            this.Size = new System.Drawing.Size(304, 108);
            this.Resize += new System.EventHandler(this.Target_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWI1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
