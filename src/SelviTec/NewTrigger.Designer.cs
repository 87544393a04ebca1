namespace SelviTec
{
    partial class NewTrigger
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DuckerLibrary.PeakFunction peakFunction1 = new DuckerLibrary.PeakFunction();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.button1 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.labelSource = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.checkBoxDynamic = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.customTrackBar1 = new UserControls.CustomTrackBar();
            this.abox1 = new UserControls.Abox();
            this.peakSmoothingControl1 = new UserControls.PeakSmoothingControl();
            this.asRbox1 = new UserControls.ASRbox();
            this.peakBar1 = new UserControls.PeakBar();
            this.noFocusTrackBar1 = new UserControls.NoFocusTrackBar();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.noFocusTrackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(12, 12);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(480, 21);
            this.comboBox1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(405, 398);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "Confirm";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(16, 83);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(59, 17);
            this.radioButton1.TabIndex = 9;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Default";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(81, 83);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(74, 17);
            this.radioButton2.TabIndex = 10;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "Advanced";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // labelSource
            // 
            this.labelSource.AutoSize = true;
            this.labelSource.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSource.Location = new System.Drawing.Point(15, 10);
            this.labelSource.Name = "labelSource";
            this.labelSource.Size = new System.Drawing.Size(51, 20);
            this.labelSource.TabIndex = 13;
            this.labelSource.Text = "label1";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(12, 106);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(485, 273);
            this.tabControl1.TabIndex = 15;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.abox1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(477, 247);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Peak Gain";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.peakSmoothingControl1);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(477, 247);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Peak Smoothing";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.asRbox1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(477, 247);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Ducking";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // checkBoxDynamic
            // 
            this.checkBoxDynamic.AutoSize = true;
            this.checkBoxDynamic.Location = new System.Drawing.Point(161, 84);
            this.checkBoxDynamic.Name = "checkBoxDynamic";
            this.checkBoxDynamic.Size = new System.Drawing.Size(67, 17);
            this.checkBoxDynamic.TabIndex = 17;
            this.checkBoxDynamic.Text = "Dynamic";
            this.checkBoxDynamic.UseVisualStyleBackColor = true;
            this.checkBoxDynamic.CheckedChanged += new System.EventHandler(this.checkBoxDynamic_CheckedChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(234, 84);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(152, 17);
            this.checkBox1.TabIndex = 18;
            this.checkBox1.Text = "Separate release threshold";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // customTrackBar1
            // 
            this.customTrackBar1.LeftVal = 0F;
            this.customTrackBar1.Location = new System.Drawing.Point(7, 54);
            this.customTrackBar1.Name = "customTrackBar1";
            this.customTrackBar1.RightVal = 0F;
            this.customTrackBar1.Size = new System.Drawing.Size(489, 22);
            this.customTrackBar1.TabIndex = 16;
            this.customTrackBar1.TwoButtons = false;
            this.customTrackBar1.LeftChanged += new UserControls.CustomTrackBar.ChangedEventHandler(this.customTrackBar1_LeftChanged);
            this.customTrackBar1.RightChanged += new UserControls.CustomTrackBar.ChangedEventHandler(this.customTrackBar1_RightChanged);
            // 
            // abox1
            // 
            this.abox1.BackColor = System.Drawing.SystemColors.Control;
            this.abox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            peakFunction1.LimitControl = false;
            peakFunction1.ReleaseFormula = Functions.Function.Formula.Line;
            peakFunction1.ReleasePower = 0.1F;
            peakFunction1.ReleasePower2 = 0F;
            this.abox1.Function = peakFunction1;
            this.abox1.Location = new System.Drawing.Point(3, 3);
            this.abox1.MinimumSize = new System.Drawing.Size(200, 179);
            this.abox1.Name = "abox1";
            this.abox1.Size = new System.Drawing.Size(465, 241);
            this.abox1.TabIndex = 7;
            // 
            // peakSmoothingControl1
            // 
            this.peakSmoothingControl1.BackColor = System.Drawing.Color.White;
            this.peakSmoothingControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakSmoothingControl1.Location = new System.Drawing.Point(6, 6);
            this.peakSmoothingControl1.Name = "peakSmoothingControl1";
            this.peakSmoothingControl1.Size = new System.Drawing.Size(462, 235);
            this.peakSmoothingControl1.TabIndex = 0;
            // 
            // asRbox1
            // 
            this.asRbox1.BackColor = System.Drawing.SystemColors.Control;
            this.asRbox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.asRbox1.Location = new System.Drawing.Point(3, 3);
            this.asRbox1.MinimumSize = new System.Drawing.Size(426, 240);
            this.asRbox1.Name = "asRbox1";
            this.asRbox1.Size = new System.Drawing.Size(465, 240);
            this.asRbox1.TabIndex = 6;
            // 
            // peakBar1
            // 
            this.peakBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.peakBar1.Location = new System.Drawing.Point(12, 39);
            this.peakBar1.Max = -1F;
            this.peakBar1.Min = -1F;
            this.peakBar1.Name = "peakBar1";
            this.peakBar1.Size = new System.Drawing.Size(480, 15);
            this.peakBar1.TabIndex = 14;
            this.peakBar1.Type = UserControls.PeakBar.BarType.Segments;
            // 
            // noFocusTrackBar1
            // 
            this.noFocusTrackBar1.LargeChange = 0;
            this.noFocusTrackBar1.Location = new System.Drawing.Point(1, 44);
            this.noFocusTrackBar1.Maximum = 1000;
            this.noFocusTrackBar1.Name = "noFocusTrackBar1";
            this.noFocusTrackBar1.Size = new System.Drawing.Size(502, 45);
            this.noFocusTrackBar1.SmallChange = 100;
            this.noFocusTrackBar1.TabIndex = 8;
            this.noFocusTrackBar1.TabStop = false;
            this.noFocusTrackBar1.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.noFocusTrackBar1.Visible = false;
            this.noFocusTrackBar1.ValueChanged += new System.EventHandler(this.noFocusTrackBar1_ValueChanged);
            // 
            // tabPage4
            // 
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(477, 247);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Identifier";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // NewTrigger
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(504, 431);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.checkBoxDynamic);
            this.Controls.Add(this.customTrackBar1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.peakBar1);
            this.Controls.Add(this.labelSource);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.noFocusTrackBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewTrigger";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Trigger";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewTrigger_FormClosing);
            this.Load += new System.EventHandler(this.NewTrigger_Load);
            this.Shown += new System.EventHandler(this.NewTrigger_Shown);
            this.Resize += new System.EventHandler(this.NewTrigger_Resize);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.noFocusTrackBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Button button1;
        private UserControls.ASRbox asRbox1;
        private System.Windows.Forms.Timer timer1;
        private UserControls.NoFocusTrackBar noFocusTrackBar1;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private UserControls.Abox abox1;
        private System.Windows.Forms.Label labelSource;
        private UserControls.PeakBar peakBar1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private UserControls.PeakSmoothingControl peakSmoothingControl1;
        private UserControls.CustomTrackBar customTrackBar1;
        private System.Windows.Forms.CheckBox checkBoxDynamic;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.TabPage tabPage4;
    }
}
