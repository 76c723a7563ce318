using System;
using System.Windows.Forms;
namespace MultichannelAsioRenderer.GUI
{
	partial class LicenseForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.licenseTextLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.licenseKeyTextBox = new System.Windows.Forms.TextBox();
            this.buttonActivate = new System.Windows.Forms.Button();
            this.buttonDeactivate = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.offlineActivationButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // licenseTextLabel
            // 
            this.licenseTextLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.licenseTextLabel.Location = new System.Drawing.Point(12, 9);
            this.licenseTextLabel.Name = "licenseTextLabel";
            this.licenseTextLabel.Size = new System.Drawing.Size(533, 32);
            this.licenseTextLabel.TabIndex = 0;
            this.licenseTextLabel.Text = "You do not have a license installed.";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "License Key:";
            // 
            // licenseKeyTextBox
            // 
            this.licenseKeyTextBox.Location = new System.Drawing.Point(15, 66);
            this.licenseKeyTextBox.Name = "licenseKeyTextBox";
            this.licenseKeyTextBox.Size = new System.Drawing.Size(357, 20);
            this.licenseKeyTextBox.TabIndex = 2;
            // 
            // buttonActivate
            // 
            this.buttonActivate.Location = new System.Drawing.Point(12, 92);
            this.buttonActivate.Name = "buttonActivate";
            this.buttonActivate.Size = new System.Drawing.Size(130, 23);
            this.buttonActivate.TabIndex = 3;
            this.buttonActivate.Text = "Activate License";
            this.buttonActivate.UseVisualStyleBackColor = true;
            this.buttonActivate.Click += new System.EventHandler(this.buttonActivate_Click);
            // 
            // buttonDeactivate
            // 
            this.buttonDeactivate.Location = new System.Drawing.Point(242, 92);
            this.buttonDeactivate.Name = "buttonDeactivate";
            this.buttonDeactivate.Size = new System.Drawing.Size(130, 23);
            this.buttonDeactivate.TabIndex = 4;
            this.buttonDeactivate.Text = "Deactivate License";
            this.buttonDeactivate.UseVisualStyleBackColor = true;
            this.buttonDeactivate.Click += new System.EventHandler(this.buttonDeactivate_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 167);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(327, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Note: For initial license activation you need to have Internet access.";
            // 
            // offlineActivationButton
            // 
            this.offlineActivationButton.Location = new System.Drawing.Point(12, 131);
            this.offlineActivationButton.Name = "offlineActivationButton";
            this.offlineActivationButton.Size = new System.Drawing.Size(130, 23);
            this.offlineActivationButton.TabIndex = 6;
            this.offlineActivationButton.Text = "Use offline activation";
            this.offlineActivationButton.UseVisualStyleBackColor = true;
            this.offlineActivationButton.Click += new System.EventHandler(this.offlineActivationButton_Click);
            // 
            // LicenseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(557, 189);
            this.Controls.Add(this.offlineActivationButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonDeactivate);
            this.Controls.Add(this.buttonActivate);
            this.Controls.Add(this.licenseKeyTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.licenseTextLabel);
            this.Name = "LicenseForm";
            this.Text = "License";
            this.Title = "License";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.Label licenseTextLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox licenseKeyTextBox;
		private System.Windows.Forms.Button buttonActivate;
		private System.Windows.Forms.Button buttonDeactivate;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button offlineActivationButton;

	}
}
