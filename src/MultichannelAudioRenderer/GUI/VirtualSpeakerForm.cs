/*
 * Edits the renderer's virtual speaker room as a COM-visible DirectShow property page. OnConnect
 * gets the renderer, subscribes to its updateData event and calls updateData once, so the layout
 * and both check boxes show the current room. The buttons, the check boxes and speaker drags in
 * the layout change the renderer's SpeakerRoom or its volume processor. Each of them then calls
 * SaveDependantToRegistry with the current input and output channel counts so the change is
 * stored. The layout control accepts edits only while the enable box is checked.
 */
using DirectShow.BaseClasses;
using NAudio.Wave;
using Org.Mentalis.Utilities;
using Sonic;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MultichannelAudioRenderer.GUI;

namespace MultichannelAudioRenderer.GUI
{
    /// <summary>
    /// The settings page which is exposed by iPropertyPage
    /// </summary>
    [ComVisible(true), Guid("CFEC950F-7F24-40D1-A5F5-6C557BD21E84")]
    public class VirtualSpeakerForm : BasePropertyPage
    {
        /// <summary>
        /// Set in OnConnect; the handlers use it without checking it, so they assume the page is
        /// connected and both wave formats exist.
        /// </summary>
        private MultichannelAudioRenderer audioRenderer;
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private SpeakerLayout speakerLayout1;
        private System.Windows.Forms.Button buttonAutoArrange;
        private System.Windows.Forms.Button buttonCre;
        private CheckBox checkBoxEnable;
        private Button buttonSavePreset;
        private Button buttonLoadPreset;
        private CheckBox checkBoxSpatialMode;

        public VirtualSpeakerForm()
        {
            InitializeComponent();

            // Kept read-only until the enable box is checked.
            speakerLayout1.Enabled = false;
            // Stores each speaker move as soon as the layout reports it.
            speakerLayout1.OnSpeakerPositionChanged += OnSpeakerPositionChanged;
        }

        public void OnSpeakerPositionChanged(object sender)
        {
            audioRenderer.SaveDependantToRegistry(audioRenderer.InputWaveFormat.Channels, audioRenderer.OutputWaveFormat.Channels);
        }

        /// <summary>
        /// Pulls room state from the renderer into the controls; sender and e are not read, so null
        /// is passed for refreshes.
        /// </summary>
        public void updateData(object sender, MultichannelAudioRendererEventArgs e)
        {
            if (this.InvokeRequired)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke((MethodInvoker) (() => {updateData(sender, e);}));

                return;
            }

            // With no room, the controls keep their values and the page is only repainted.
            if (audioRenderer.SpeakerRoom != null)
            {
                speakerLayout1.setVirtualSpeakerRoom(audioRenderer.SpeakerRoom);
                // Assigning Checked a different value raises that box's CheckedChanged handler,
                // which writes the value back to the room and saves to the registry again.
                checkBoxSpatialMode.Checked = audioRenderer.SpeakerRoom.volumeProjectionMode == VirtualSpeakerRoom.VolumeProjectionMode.SpatialMode;
                checkBoxEnable.Checked = audioRenderer.SpeakerRoom.getVolumeProcessor().Enabled;
            }
            this.Invalidate();
        }

        public override HRESULT OnConnect(IntPtr pUnknown)
        {
            audioRenderer = (MultichannelAudioRenderer) Marshal.GetObjectForIUnknown(pUnknown);

            audioRenderer.updateData += updateData;

            // Fills the controls once, because the renderer raises updateData only later.
            updateData(null, null);
            
            return COMHelper.NOERROR;
        }

        public override HRESULT OnDisconnect()
        {
            // The frame lets the page go: the renderer no longer calls it.
            if (audioRenderer != null)
            {
                audioRenderer.updateData -= updateData;
            }
            return base.OnDisconnect();
        }



        private void buttonCre_Click(object sender, EventArgs e)
        {
            // Replaces the room; the layout must then be given the new object, or it keeps drawing
            // the old one.
            audioRenderer.createNewSpeakerRoom();
            speakerLayout1.setVirtualSpeakerRoom(audioRenderer.SpeakerRoom);
            speakerLayout1.autoArrangeSpeakers();
            audioRenderer.SaveDependantToRegistry(audioRenderer.InputWaveFormat.Channels, audioRenderer.OutputWaveFormat.Channels);

            // The new room starts disabled. If the boxes were checked, clearing them runs their
            // handlers, which turn the new room's processor off, set user mode and save again.
            speakerLayout1.Enabled = false;
            checkBoxEnable.Checked = false;
            checkBoxSpatialMode.Checked = false;
        }

        private void buttonAutoArrange_Click(object sender, EventArgs e)
        {
            speakerLayout1.autoArrangeSpeakers();
            audioRenderer.SaveDependantToRegistry(audioRenderer.InputWaveFormat.Channels, audioRenderer.OutputWaveFormat.Channels);
        }

        private void buttonLoadPreset_Click(object sender, EventArgs e)
        {
            // Without a room there is nothing to load into or save, so no dialog is shown.
            if (audioRenderer.SpeakerRoom == null)
            {
                return;
            }
            
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Speaker files|*.spk";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                audioRenderer.SpeakerRoom.loadFromFile(dlg.FileName);
                // Refreshes the layout and boxes from the loaded state before it is stored.
                updateData(null, null);
                audioRenderer.SaveDependantToRegistry(audioRenderer.InputWaveFormat.Channels, audioRenderer.OutputWaveFormat.Channels);
            }
        }

        private void buttonSavePreset_Click(object sender, EventArgs e)
        {
            if (audioRenderer.SpeakerRoom == null)
            {
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Speaker files|*.spk";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                audioRenderer.SpeakerRoom.saveToFile(dlg.FileName);
                updateData(null, null);
            }
        }

        private void checkBoxEnable_CheckedChanged(object sender, EventArgs e)
        {
            // Without a room, every control is forced off. Clearing the box from inside its own
            // handler runs it again once, and that call takes this same path.
            if (audioRenderer.SpeakerRoom == null)
            {
                speakerLayout1.Enabled = false;
                checkBoxEnable.Checked = false;
                checkBoxSpatialMode.Checked = false;
                return;
            }

            if (audioRenderer.SpeakerRoom.getVolumeProcessor() != null)
            {
                audioRenderer.SpeakerRoom.getVolumeProcessor().Enabled = checkBoxEnable.Checked;
                // Disabling also clears spatial mode, which raises the spatial handler before this
                // method continues.
                if (!checkBoxEnable.Checked)
                {
                    checkBoxSpatialMode.Checked = false;
                }
                // The mode follows the spatial box. For example, enable checked and spatial
                // unchecked gives UserMode.
                audioRenderer.SpeakerRoom.volumeProjectionMode = checkBoxSpatialMode.Checked ? VirtualSpeakerRoom.VolumeProjectionMode.SpatialMode : VirtualSpeakerRoom.VolumeProjectionMode.UserMode;
                speakerLayout1.Enabled = checkBoxEnable.Checked;
            }
            // Saves even when the room has no volume processor.
            audioRenderer.SaveDependantToRegistry(audioRenderer.InputWaveFormat.Channels, audioRenderer.OutputWaveFormat.Channels);
        }

        private void checkBoxSpatialMode_CheckedChanged(object sender, EventArgs e)
        {
            if (audioRenderer.SpeakerRoom == null)
            {
                speakerLayout1.Enabled = false;
                checkBoxEnable.Checked = false;
                checkBoxSpatialMode.Checked = false;
                return;
            }

            if (audioRenderer.SpeakerRoom.getVolumeProcessor() != null)
            {
                audioRenderer.SpeakerRoom.getVolumeProcessor().Enabled = checkBoxEnable.Checked;
                // The processor state written just above is the enable box's value before this
                // line changes it. The resulting enable handler then writes the new value.
                // Checking spatial mode turns enabling on; unchecking leaves it as it is.
                checkBoxEnable.Checked |= checkBoxSpatialMode.Checked;
                // Worked case: with enable off, checking spatial first writes Enabled = false. The
                // enable handler then sets Enabled = true and SpatialMode and saves, and this
                // method sets SpatialMode again and saves a second time.
                if(checkBoxSpatialMode.Checked)
                {
                    audioRenderer.SpeakerRoom.volumeProjectionMode = VirtualSpeakerRoom.VolumeProjectionMode.SpatialMode;
                }
                else
                {
                    audioRenderer.SpeakerRoom.volumeProjectionMode = VirtualSpeakerRoom.VolumeProjectionMode.UserMode;
                }
                // Reads the enable box after the possible change above, so checking spatial also
                // unlocks the layout.
                speakerLayout1.Enabled = checkBoxEnable.Checked;
            }
            audioRenderer.SaveDependantToRegistry(audioRenderer.InputWaveFormat.Channels, audioRenderer.OutputWaveFormat.Channels);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Designer components are released only on an explicit Dispose.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkBoxEnable = new System.Windows.Forms.CheckBox();
            this.buttonSavePreset = new System.Windows.Forms.Button();
            this.buttonLoadPreset = new System.Windows.Forms.Button();
            this.buttonAutoArrange = new System.Windows.Forms.Button();
            this.buttonCre = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.speakerLayout1 = new SpeakerLayout();
            this.checkBoxSpatialMode = new System.Windows.Forms.CheckBox();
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
