namespace MultichannelAsioRenderer.GUI
{
	partial class DriverForm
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
			this.comboBoxOutputSamplerate = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.instanceLabel = new System.Windows.Forms.Label();
			this.buttonOpenControlPanel = new System.Windows.Forms.Button();
			this.hqResamplingMode = new System.Windows.Forms.CheckBox();
			this.agcMode = new System.Windows.Forms.CheckBox();
			this.maxAgc = new System.Windows.Forms.NumericUpDown();
			this.label8 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.maxAgc)).BeginInit();
			this.SuspendLayout();
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(27, 26);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(406, 21);
			this.comboBox1.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(24, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(116, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Audio-Driver for output:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(24, 152);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "Output channels:";
			// 
			// labelChannels
			// 
			this.labelChannels.Location = new System.Drawing.Point(119, 152);
			this.labelChannels.Name = "labelChannels";
			this.labelChannels.Size = new System.Drawing.Size(80, 13);
			this.labelChannels.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(24, 167);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 13);
			this.label3.TabIndex = 4;
			this.label3.Text = "Output samplerate:";
			// 
			// labelSampleRate
			// 
			this.labelSampleRate.Location = new System.Drawing.Point(119, 167);
			this.labelSampleRate.Name = "labelSampleRate";
			this.labelSampleRate.Size = new System.Drawing.Size(80, 13);
			this.labelSampleRate.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(24, 182);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(81, 13);
			this.label4.TabIndex = 6;
			this.label4.Text = "Bits per sample:";
			// 
			// labelBitsPerSample
			// 
			this.labelBitsPerSample.Location = new System.Drawing.Point(119, 182);
			this.labelBitsPerSample.Name = "labelBitsPerSample";
			this.labelBitsPerSample.Size = new System.Drawing.Size(80, 13);
			this.labelBitsPerSample.TabIndex = 7;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(24, 212);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 13);
			this.label5.TabIndex = 8;
			this.label5.Text = "Input channels:";
			// 
			// labelInputChannels
			// 
			this.labelInputChannels.Location = new System.Drawing.Point(119, 212);
			this.labelInputChannels.Name = "labelInputChannels";
			this.labelInputChannels.Size = new System.Drawing.Size(150, 13);
			this.labelInputChannels.TabIndex = 9;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(24, 227);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(88, 13);
			this.label6.TabIndex = 10;
			this.label6.Text = "Input samplerate:";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(24, 242);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(81, 13);
			this.label7.TabIndex = 11;
			this.label7.Text = "Bits per sample:";
			// 
			// labelInputSampleRate
			// 
			this.labelInputSampleRate.Location = new System.Drawing.Point(119, 227);
			this.labelInputSampleRate.Name = "labelInputSampleRate";
			this.labelInputSampleRate.Size = new System.Drawing.Size(150, 13);
			this.labelInputSampleRate.TabIndex = 12;
			// 
			// labelInputBitsPerSample
			// 
			this.labelInputBitsPerSample.Location = new System.Drawing.Point(119, 242);
			this.labelInputBitsPerSample.Name = "labelInputBitsPerSample";
			this.labelInputBitsPerSample.Size = new System.Drawing.Size(150, 13);
			this.labelInputBitsPerSample.TabIndex = 13;
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(24, 264);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(0, 13);
			this.messageLabel.TabIndex = 14;
			// 
			// comboBoxOutputSamplerate
			// 
			this.comboBoxOutputSamplerate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxOutputSamplerate.FormattingEnabled = true;
			this.comboBoxOutputSamplerate.Items.AddRange(new object[] {
            "Automatic",
            "8000",
            "11025",
            "22050",
            "24000",
            "32000",
            "44100",
            "48000",
            "96000",
            "192000"});
			this.comboBoxOutputSamplerate.Location = new System.Drawing.Point(336, 85);
			this.comboBoxOutputSamplerate.Name = "comboBoxOutputSamplerate";
			this.comboBoxOutputSamplerate.Size = new System.Drawing.Size(97, 21);
			this.comboBoxOutputSamplerate.TabIndex = 18;
			this.comboBoxOutputSamplerate.SelectedIndexChanged += new System.EventHandler(this.comboBoxOutputSamplerate_SelectedIndexChanged);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(333, 69);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(96, 13);
			this.label9.TabIndex = 17;
			this.label9.Text = "Output samplerate:";
			// 
			// instanceLabel
			// 
			this.instanceLabel.AutoSize = true;
			this.instanceLabel.Location = new System.Drawing.Point(25, 275);
			this.instanceLabel.Name = "instanceLabel";
			this.instanceLabel.Size = new System.Drawing.Size(41, 13);
			this.instanceLabel.TabIndex = 19;
			this.instanceLabel.Text = "label10";
			// 
			// buttonOpenControlPanel
			// 
			this.buttonOpenControlPanel.Location = new System.Drawing.Point(27, 59);
			this.buttonOpenControlPanel.Name = "buttonOpenControlPanel";
			this.buttonOpenControlPanel.Size = new System.Drawing.Size(143, 23);
			this.buttonOpenControlPanel.TabIndex = 20;
			this.buttonOpenControlPanel.Text = "Driver Configuration";
			this.buttonOpenControlPanel.UseVisualStyleBackColor = true;
			this.buttonOpenControlPanel.Click += new System.EventHandler(this.buttonOpenControlPanel_Click);
			// 
			// hqResamplingMode
			// 
			this.hqResamplingMode.AutoSize = true;
			this.hqResamplingMode.Location = new System.Drawing.Point(28, 88);
			this.hqResamplingMode.Name = "hqResamplingMode";
			this.hqResamplingMode.Size = new System.Drawing.Size(229, 17);
			this.hqResamplingMode.TabIndex = 21;
			this.hqResamplingMode.Text = "High quality Lancoz (sinc) resampling mode";
			this.hqResamplingMode.UseVisualStyleBackColor = true;
			this.hqResamplingMode.CheckedChanged += new System.EventHandler(this.hqResamplingMode_CheckedChanged);
			// 
			// agcMode
			// 
			this.agcMode.AutoSize = true;
			this.agcMode.Location = new System.Drawing.Point(28, 111);
			this.agcMode.Name = "agcMode";
			this.agcMode.Size = new System.Drawing.Size(134, 17);
			this.agcMode.TabIndex = 22;
			this.agcMode.Text = "Automatic Gain Control";
			this.agcMode.UseVisualStyleBackColor = true;
			this.agcMode.CheckedChanged += new System.EventHandler(this.agcMode_CheckedChanged);
			// 
			// maxAgc
			// 
			this.maxAgc.AutoSize = true;
			this.maxAgc.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.maxAgc.DecimalPlaces = 1;
			this.maxAgc.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.maxAgc.Location = new System.Drawing.Point(256, 110);
			this.maxAgc.Margin = new System.Windows.Forms.Padding(0, 5, 5, 5);
			this.maxAgc.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            65536});
			this.maxAgc.Name = "maxAgc";
			this.maxAgc.ReadOnly = true;
			this.maxAgc.Size = new System.Drawing.Size(50, 20);
			this.maxAgc.TabIndex = 23;
			this.maxAgc.TabStop = false;
			this.maxAgc.ValueChanged += new System.EventHandler(this.maxAgc_ValueChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(168, 112);
			this.label8.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(85, 13);
			this.label8.TabIndex = 24;
			this.label8.Text = "Max Gain Value:";
			// 
			// DriverForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(458, 325);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.maxAgc);
			this.Controls.Add(this.agcMode);
			this.Controls.Add(this.hqResamplingMode);
			this.Controls.Add(this.buttonOpenControlPanel);
			this.Controls.Add(this.instanceLabel);
			this.Controls.Add(this.comboBoxOutputSamplerate);
			this.Controls.Add(this.label9);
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
			this.Title = "Drivers";
			((System.ComponentModel.ISupportInitialize)(this.maxAgc)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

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
		private System.Windows.Forms.ComboBox comboBoxOutputSamplerate;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label instanceLabel;
		private System.Windows.Forms.Button buttonOpenControlPanel;
		private System.Windows.Forms.CheckBox hqResamplingMode;
		private System.Windows.Forms.CheckBox agcMode;
		private System.Windows.Forms.NumericUpDown maxAgc;
		private System.Windows.Forms.Label label8;


	}
}
