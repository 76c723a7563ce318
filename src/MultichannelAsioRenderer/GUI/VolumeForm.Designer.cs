using System;
using System.Drawing;
using System.Windows.Forms;

namespace MultichannelAsioRenderer.GUI
{
    partial class VolumeForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private NAudio.Gui.VolumeSlider masterVolume;
        private Label label1;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.masterVolume = new NAudio.Gui.VolumeSlider();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Master Volume";
            // 
            // masterVolume
            // 
            this.masterVolume.Location = new System.Drawing.Point(20, 28);
            this.masterVolume.Name = "masterVolume";
            this.masterVolume.Size = new System.Drawing.Size(160, 15);
            this.masterVolume.TabIndex = 0;
            this.masterVolume.VolumeChanged += new System.EventHandler(this.masterVolume_VolumeChanged);
            // 
            // VolumeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.masterVolume);
            this.Name = "VolumeForm";
            this.Text = "Output Volumes";
            this.Title = "Output Volumes";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
