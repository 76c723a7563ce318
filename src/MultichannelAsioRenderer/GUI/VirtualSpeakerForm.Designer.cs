using System;
using System.Windows.Forms;

namespace MultichannelAsioRenderer.GUI
{
    partial class VirtualSpeakerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private SpeakerLayout speakerLayout1;
        private System.Windows.Forms.Button buttonAutoArrange;
        private System.Windows.Forms.Button buttonCre;
        private System.Windows.Forms.CheckBox checkBoxEnable;
        private System.Windows.Forms.Button buttonSavePreset;
        private System.Windows.Forms.Button buttonLoadPreset;
        private System.Windows.Forms.CheckBox checkBoxSpatialMode;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            speakerLayout1.DisposeTimer();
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkBoxSpatialMode = new System.Windows.Forms.CheckBox();
            this.checkBoxEnable = new System.Windows.Forms.CheckBox();
            this.buttonSavePreset = new System.Windows.Forms.Button();
            this.buttonLoadPreset = new System.Windows.Forms.Button();
            this.buttonAutoArrange = new System.Windows.Forms.Button();
            this.buttonCre = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.speakerLayout1 = new SpeakerLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.speakerLayout1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.checkBoxSpatialMode);
            this.panel1.Controls.Add(this.checkBoxEnable);
            this.panel1.Controls.Add(this.buttonSavePreset);
            this.panel1.Controls.Add(this.buttonLoadPreset);
            this.panel1.Controls.Add(this.buttonAutoArrange);
            this.panel1.Controls.Add(this.buttonCre);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 431);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(733, 58);
            this.panel1.TabIndex = 0;
            // 
            // checkBoxEnable
            // 
            this.checkBoxEnable.AutoSize = true;
            this.checkBoxEnable.Location = new System.Drawing.Point(579, 10);
            this.checkBoxEnable.Name = "checkBoxEnable";
            this.checkBoxEnable.Size = new System.Drawing.Size(133, 17);
            this.checkBoxEnable.TabIndex = 4;
            this.checkBoxEnable.Text = "Enable Speaker Room";
            this.checkBoxEnable.UseVisualStyleBackColor = true;
            this.checkBoxEnable.CheckedChanged += new System.EventHandler(this.checkBoxEnable_CheckedChanged);
            // 
            // buttonSavePreset
            // 
            this.buttonSavePreset.Location = new System.Drawing.Point(452, 14);
            this.buttonSavePreset.Name = "buttonSavePreset";
            this.buttonSavePreset.Size = new System.Drawing.Size(100, 23);
            this.buttonSavePreset.TabIndex = 3;
            this.buttonSavePreset.Text = "Save Preset";
            this.buttonSavePreset.UseVisualStyleBackColor = true;
            this.buttonSavePreset.Click += new System.EventHandler(this.buttonSavePreset_Click);
            // 
            // buttonLoadPreset
            // 
            this.buttonLoadPreset.Location = new System.Drawing.Point(308, 14);
            this.buttonLoadPreset.Name = "buttonLoadPreset";
            this.buttonLoadPreset.Size = new System.Drawing.Size(100, 23);
            this.buttonLoadPreset.TabIndex = 2;
            this.buttonLoadPreset.Text = "Load Preset";
            this.buttonLoadPreset.UseVisualStyleBackColor = true;
            this.buttonLoadPreset.Click += new System.EventHandler(this.buttonLoadPreset_Click);
            // 
            // buttonAutoArrange
            // 
            this.buttonAutoArrange.Location = new System.Drawing.Point(164, 14);
            this.buttonAutoArrange.Name = "buttonAutoArrange";
            this.buttonAutoArrange.Size = new System.Drawing.Size(100, 23);
            this.buttonAutoArrange.TabIndex = 1;
            this.buttonAutoArrange.Text = "Auto Arrange";
            this.buttonAutoArrange.UseVisualStyleBackColor = true;
            this.buttonAutoArrange.Click += new System.EventHandler(this.buttonAutoArrange_Click);
            // 
            // buttonCre
            // 
            this.buttonCre.Location = new System.Drawing.Point(20, 14);
            this.buttonCre.Name = "buttonCre";
            this.buttonCre.Size = new System.Drawing.Size(100, 23);
            this.buttonCre.TabIndex = 0;
            this.buttonCre.Text = "Create New...";
            this.buttonCre.UseVisualStyleBackColor = true;
            this.buttonCre.Click += new System.EventHandler(this.buttonCre_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.speakerLayout1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(733, 431);
            this.panel2.TabIndex = 1;
            // 
            // speakerLayout1
            // 
            this.speakerLayout1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.speakerLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.speakerLayout1.Location = new System.Drawing.Point(0, 0);
            this.speakerLayout1.Name = "speakerLayout1";
            this.speakerLayout1.Size = new System.Drawing.Size(733, 431);
            this.speakerLayout1.TabIndex = 0;
            this.speakerLayout1.TabStop = false;
            // 
            // checkBoxSpatialMode
            // 
            this.checkBoxSpatialMode.AutoSize = true;
            this.checkBoxSpatialMode.Location = new System.Drawing.Point(579, 32);
            this.checkBoxSpatialMode.Name = "checkBoxSpatialMode";
            this.checkBoxSpatialMode.Size = new System.Drawing.Size(146, 17);
            this.checkBoxSpatialMode.TabIndex = 5;
            this.checkBoxSpatialMode.Text = "Enable Spatial FFT-Mode";
            this.checkBoxSpatialMode.UseVisualStyleBackColor = true;
            this.checkBoxSpatialMode.CheckedChanged += new System.EventHandler(this.checkBoxSpatialMode_CheckedChanged);
            //
            // VirtualSpeakerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(733, 489);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "VirtualSpeakerForm";
            this.Text = "Virtual Speaker Room";
            this.Title = "Virtual Speaker Room";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.speakerLayout1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
