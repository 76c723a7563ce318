namespace MultiChannelAsioRenderer.GUI
{
    partial class DriverForm
    {
        private MultiChannelAsioRenderer asioRenderer = null;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelChannels;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelSampleRate;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelBitsPerSample;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelInputChannels;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label labelInputSampleRate;
        private System.Windows.Forms.Label labelInputBitsPerSample;
        private System.Windows.Forms.Label messageLabel;


        #region Dispose



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #endregion
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelChannels = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelSampleRate = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelBitsPerSample = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.labelInputChannels = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.labelInputSampleRate = new System.Windows.Forms.Label();
            this.labelInputBitsPerSample = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(28, 34);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(218, 21);
            this.comboBox1.TabIndex = 1;

            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(25, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(114, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "ASIO-Driver for output:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(25, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Output Channels:";
            // 
            // labelChannels
            // 
            this.labelChannels.Location = new System.Drawing.Point(120, 68);
            this.labelChannels.Name = "labelChannels";
            this.labelChannels.Size = new System.Drawing.Size(150, 13);
            this.labelChannels.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(25, 83);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(98, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Output Samplerate:";
            // 
            // labelSampleRate
            // 
            this.labelSampleRate.Location = new System.Drawing.Point(120, 83);
            this.labelSampleRate.Name = "labelSampleRate";
            this.labelSampleRate.Size = new System.Drawing.Size(150, 13);
            this.labelSampleRate.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(25, 98);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(83, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Bits per Sample:";
            // 
            // labelBitsPerSample
            // 
            this.labelBitsPerSample.Location = new System.Drawing.Point(120, 98);
            this.labelBitsPerSample.Name = "labelBitsPerSample";
            this.labelBitsPerSample.Size = new System.Drawing.Size(150, 13);
            this.labelBitsPerSample.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(25, 128);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(81, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Input Channels:";
            // 
            // labelInputChannels
            // 
            this.labelInputChannels.Location = new System.Drawing.Point(120, 128);
            this.labelInputChannels.Name = "labelInputChannels";
            this.labelInputChannels.Size = new System.Drawing.Size(150, 13);
            this.labelInputChannels.TabIndex = 9;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(25, 143);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(90, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Input Samplerate:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(25, 158);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(83, 13);
            this.label7.TabIndex = 11;
            this.label7.Text = "Bits per Sample:";
            // 
            // labelInputSampleRate
            // 
            this.labelInputSampleRate.Location = new System.Drawing.Point(120, 143);
            this.labelInputSampleRate.Name = "labelInputSampleRate";
            this.labelInputSampleRate.Size = new System.Drawing.Size(150, 13);
            this.labelInputSampleRate.TabIndex = 12;
            // 
            // labelInputBitsPerSample
            // 
            this.labelInputBitsPerSample.Location = new System.Drawing.Point(120, 158);
            this.labelInputBitsPerSample.Name = "labelInputBitsPerSample";
            this.labelInputBitsPerSample.Size = new System.Drawing.Size(150, 13);
            this.labelInputBitsPerSample.TabIndex = 13;
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSize = true;
            this.messageLabel.Location = new System.Drawing.Point(25, 188);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(0, 13);
            this.messageLabel.TabIndex = 14;
            // 
            // DriverForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(291, 210);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.labelInputBitsPerSample);
            this.Controls.Add(this.labelInputSampleRate);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.labelInputChannels);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.labelBitsPerSample);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.labelSampleRate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.labelChannels);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Name = "DriverForm";
            this.Text = "Drivers";
            Title = "Drivers";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
