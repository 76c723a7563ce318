namespace MultichannelAsioRenderer.GUI
{
    partial class ChannelMappingForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button buttonResetDefault;
        private System.Windows.Forms.Button buttonSaveMapping;
        private System.Windows.Forms.Button buttonLoadMapping;
        private ChannelGrid channelGrid;
        private System.Windows.Forms.Button buttonSaveDefault;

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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonSaveDefault = new System.Windows.Forms.Button();
            this.buttonResetDefault = new System.Windows.Forms.Button();
            this.buttonSaveMapping = new System.Windows.Forms.Button();
            this.buttonLoadMapping = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.channelGrid = new ChannelGrid();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.channelGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonSaveDefault);
            this.panel1.Controls.Add(this.buttonResetDefault);
            this.panel1.Controls.Add(this.buttonSaveMapping);
            this.panel1.Controls.Add(this.buttonLoadMapping);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 266);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(477, 44);
            this.panel1.TabIndex = 1;
            // 
            // buttonSaveDefault
            // 
            this.buttonSaveDefault.Location = new System.Drawing.Point(116, 10);
            this.buttonSaveDefault.Name = "buttonSaveDefault";
            this.buttonSaveDefault.Size = new System.Drawing.Size(132, 22);
            this.buttonSaveDefault.TabIndex = 3;
            this.buttonSaveDefault.Text = "Save Default";
            this.buttonSaveDefault.UseVisualStyleBackColor = true;
            this.buttonSaveDefault.Click += new System.EventHandler(this.buttonSaveDefault_Click);
            // 
            // buttonResetDefault
            // 
            this.buttonResetDefault.Location = new System.Drawing.Point(268, 10);
            this.buttonResetDefault.Name = "buttonResetDefault";
            this.buttonResetDefault.Size = new System.Drawing.Size(82, 22);
            this.buttonResetDefault.TabIndex = 2;
            this.buttonResetDefault.Text = "Reset Default";
            this.buttonResetDefault.UseVisualStyleBackColor = true;
            this.buttonResetDefault.Click += new System.EventHandler(this.buttonResetDefault_Click);
            // 
            // buttonSaveMapping
            // 
            this.buttonSaveMapping.Location = new System.Drawing.Point(370, 10);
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
            this.buttonLoadMapping.Size = new System.Drawing.Size(84, 22);
            this.buttonLoadMapping.TabIndex = 0;
            this.buttonLoadMapping.Text = "Load Mapping";
            this.buttonLoadMapping.UseVisualStyleBackColor = true;
            this.buttonLoadMapping.Click += new System.EventHandler(this.buttonLoadMapping_Click);
            // 
            // panel2
            // 
            this.panel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel2.Controls.Add(this.channelGrid);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(477, 266);
            this.panel2.TabIndex = 2;
            // 
            // channelGrid
            // 
            this.channelGrid.AllowUserToAddRows = false;
            this.channelGrid.AllowUserToDeleteRows = false;
            this.channelGrid.AllowUserToResizeColumns = false;
            this.channelGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.channelGrid.CausesValidation = false;
            this.channelGrid.ChannelNames = null;
            this.channelGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.channelGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.channelGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.channelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.channelGrid.InputChannelCount = 0;
            this.channelGrid.Location = new System.Drawing.Point(0, 0);
            this.channelGrid.MultiSelect = false;
            this.channelGrid.Name = "channelGrid";
            this.channelGrid.OutputChannelCount = 0;
            this.channelGrid.RowHeadersWidth = 60;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.channelGrid.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.channelGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.channelGrid.ShowEditingIcon = false;
            this.channelGrid.Size = new System.Drawing.Size(477, 266);
            this.channelGrid.TabIndex = 0;
            // 
            // ChannelMappingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(477, 310);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "ChannelMappingForm";
            this.Text = "Channel Mapping";
            this.Title = "Channel Mapping";
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.channelGrid)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
