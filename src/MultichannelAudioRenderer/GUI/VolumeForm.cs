/*
 * Sets the renderer's master volume and per-channel output volumes as a COM-visible DirectShow
 * property page. OnConnect subscribes to the renderer's updateData event and runs updateData once.
 * On the UI thread, that method removes the previous channel controls and builds one labelled
 * slider per output channel in a three-column grid. The initial values come from Volumes and
 * MasterVolume. Slider moves write back to the renderer and are stored through
 * SaveDependantToRegistry once both wave formats are known.
 */
using DirectShow.BaseClasses;
using NAudio.Gui;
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
    [ComVisible(true), Guid("D7F65996-ACB0-40A8-AE14-69AA8613CF8C")]
    public class VolumeForm : BasePropertyPage
    {
        private MultichannelAudioRenderer audioRenderer;
        /// <summary>
        /// A slider's array index is its output channel number; volumeChanged recovers the channel
        /// by searching this array.
        /// </summary>
        private VolumeSlider[] sliders;
        private int channels;
        /// <summary>
        /// The lock is taken only on the UI thread, because updateData marshals itself there before
        /// taking it.
        /// </summary>
        private object syncObject = new object();
        private System.ComponentModel.IContainer components;

        public VolumeForm()
        {
            InitializeComponent();
        }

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


            lock (syncObject)
            {
                // Walks backwards because removing a control shifts the indices of the later ones.
                // The "Master Volume" label and the masterVolume slider do not match the tests and
                // stay.
                for (int i = (this.Controls.Count - 1); i >= 0; i--)
                {
                    Control ctl = this.Controls[i];
                    if (ctl is Label && ctl.Text.StartsWith("Channel"))
                    {
                        this.Controls.Remove(ctl);
                        ctl.Dispose();
                    }
                    if (ctl is VolumeSlider && !ctl.Name.Equals("masterVolume"))
                    {
                        this.Controls.Remove(ctl);
                        ctl.Dispose();
                    }
                }
                // Layout is suspended while the new controls are added and resumed once after the
                // loop.
                this.SuspendLayout();

                channels = audioRenderer.OutputChannelCount;

                sliders = new VolumeSlider[channels];


                for (int i = 0; i < channels; i++)
                {
                    VolumeSlider vol = new VolumeSlider();
                    Label label = new Label();

                    label.Text = "Channel " + (i + 1);

                    sliders[i] = vol;

                    // Three per row, 200 pixels apart and 40 per row. For example, i = 4 gives
                    // column 1 and row 1, so the label goes at (220, 100) and the slider at (220,
                    // 115).
                    label.Location = new System.Drawing.Point(20 + (i % 3) * 200, 60 + ((i / 3) * 40));
                    vol.Location = new System.Drawing.Point(20 + (i % 3) * 200, 75 + ((i / 3) * 40)); ;
                    vol.Size = new System.Drawing.Size(160, 15);
                    // With no Volumes object, every channel slider starts at 0.
                    if (audioRenderer.Volumes != null)
                    {

                        vol.Volume = audioRenderer.Volumes.getVolume(i);
                    }
                    else
                    {
                        vol.Volume = 0.0F;
                    }
                    label.Height = 15;
                    // Attached only after the initial value is set, so loading the values does not
                    // run the handler or save them again.
                    vol.VolumeChanged += new System.EventHandler(this.volumeChanged);

                    this.Controls.Add(label);
                    this.Controls.Add(vol);
                }

                this.ResumeLayout(false);
                this.PerformLayout();

                // The master slider is not rebuilt, only given the renderer's current value.
                masterVolume.Volume = audioRenderer.MasterVolume.getMasterVolume();
            }
        }

        /// <summary>
        /// Nothing page-specific happens on activation; the sliders are built by updateData.
        /// </summary>
        public override HRESULT OnActivate()

        {
            return base.OnActivate();
        }

        public override HRESULT OnConnect(IntPtr pUnknown)
        {
            audioRenderer = (MultichannelAudioRenderer) Marshal.GetObjectForIUnknown(pUnknown);

            audioRenderer.updateData += updateData;

            // Builds the sliders at once instead of waiting for the first renderer event.
            this.updateData(null, null);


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

        private void masterVolume_VolumeChanged(object sender, EventArgs e)
        {
            // Only the master slider is wired to this handler, so the sender is always that
            // slider.
            VolumeSlider vol = (VolumeSlider)sender;
            
            audioRenderer.MasterVolume.setMasterVolume(vol.Volume);

            // Registry storage is skipped while either wave format is unknown.
            if (audioRenderer != null && audioRenderer.InputWaveFormat != null && audioRenderer.OutputWaveFormat != null)
            {
                audioRenderer.SaveDependantToRegistry(audioRenderer.InputWaveFormat.Channels, audioRenderer.OutputWaveFormat.Channels);
            }
        }

        private void volumeChanged(object sender, EventArgs e)
        {
            VolumeSlider vol = (VolumeSlider) sender;

            // Returns -1 for a slider that is not in the current array, and that value is then
            // skipped.
            int channel = Array.IndexOf(sliders, vol);
            
            if (channel >= 0 && audioRenderer.Volumes != null)
            {
                audioRenderer.Volumes.setVolume(channel, vol.Volume);
            }

            if (audioRenderer != null && audioRenderer.InputWaveFormat != null && audioRenderer.OutputWaveFormat != null)
            {
                audioRenderer.SaveDependantToRegistry(audioRenderer.InputWaveFormat.Channels, audioRenderer.OutputWaveFormat.Channels);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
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
        /// <summary>
        /// The name "masterVolume" is what updateData checks to keep this slider when it clears the
        /// channel sliders.
        /// </summary>
        private VolumeSlider masterVolume;
        private Label label1;
        ~VolumeForm() {} 
    }
}
