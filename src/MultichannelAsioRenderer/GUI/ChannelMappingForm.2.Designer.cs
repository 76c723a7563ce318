namespace MultiChannelAsioRenderer.GUI
{
    partial class ChannelMappingForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ClickableGrid clickableGrid1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button buttonResetDefault;
        private System.Windows.Forms.Button buttonSaveMapping;
        private System.Windows.Forms.Button buttonLoadMapping;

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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.clickableGrid1 = new ClickableGrid();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonResetDefault = new System.Windows.Forms.Button();
            this.buttonSaveMapping = new System.Windows.Forms.Button();
            this.buttonLoadMapping = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // clickableGrid1
            // 
            this.clickableGrid1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clickableGrid1.BackColor = System.Drawing.Color.White;
            this.clickableGrid1.ChannelNames = null;
            this.clickableGrid1.ColumnsCount = 1;
            this.clickableGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clickableGrid1.EnableSort = true;
            this.clickableGrid1.FixedColumns = 1;
            this.clickableGrid1.FixedRows = 1;
            this.clickableGrid1.ForeColor = System.Drawing.Color.White;
            this.clickableGrid1.InputChannelCount = 0;
            this.clickableGrid1.Location = new System.Drawing.Point(0, 0);
            this.clickableGrid1.Name = "clickableGrid1";
            this.clickableGrid1.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.clickableGrid1.OutputChannelCount = 0;
            this.clickableGrid1.RowsCount = 2;
            this.clickableGrid1.SelectionMode = SourceGrid.GridSelectionMode.Row;
            this.clickableGrid1.Size = new System.Drawing.Size(450, 195);
            this.clickableGrid1.TabIndex = 0;
            this.clickableGrid1.TabStop = true;
            this.clickableGrid1.ToolTipText = "";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonResetDefault);
            this.panel1.Controls.Add(this.buttonSaveMapping);
            this.panel1.Controls.Add(this.buttonLoadMapping);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 195);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(450, 44);
            this.panel1.TabIndex = 1;
            // 
            // buttonResetDefault
            // 
            this.buttonResetDefault.Location = new System.Drawing.Point(179, 11);
            this.buttonResetDefault.Name = "buttonResetDefault";
            this.buttonResetDefault.Size = new System.Drawing.Size(92, 22);
            this.buttonResetDefault.TabIndex = 2;
            this.buttonResetDefault.Text = "Reset Default";
            this.buttonResetDefault.UseVisualStyleBackColor = true;
            this.buttonResetDefault.Click += new System.EventHandler(this.buttonResetDefault_Click);
            // 
            // buttonSaveMapping
            // 
            this.buttonSaveMapping.Location = new System.Drawing.Point(346, 10);
            this.buttonSaveMapping.Name = "buttonSaveMapping";
            this.buttonSaveMapping.Size = new System.Drawing.Size(92, 22);
            this.buttonSaveMapping.TabIndex = 1;
            this.buttonSaveMapping.Text = "Save Mapping";
            this.buttonSaveMapping.UseVisualStyleBackColor = true;
            this.buttonSaveMapping.Click += new System.EventHandler(this.buttonSaveMapping_Click);
            // 
            // buttonLoadMapping
            // 
            this.buttonLoadMapping.Location = new System.Drawing.Point(12, 10);
            this.buttonLoadMapping.Name = "buttonLoadMapping";
            this.buttonLoadMapping.Size = new System.Drawing.Size(92, 22);
            this.buttonLoadMapping.TabIndex = 0;
            this.buttonLoadMapping.Text = "Load Mapping";
            this.buttonLoadMapping.UseVisualStyleBackColor = true;
            this.buttonLoadMapping.Click += new System.EventHandler(this.buttonLoadMapping_Click);
            // 
            // panel2
            // 
            this.panel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel2.Controls.Add(this.clickableGrid1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(450, 195);
            this.panel2.TabIndex = 2;
            // 
            // ChannelMappingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(450, 239);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "ChannelMappingForm";
            this.Text = "Channel Mapping";
            Title = "Channel Mapping";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
