/*
 * A property page showing a master volume slider plus one slider per renderer output channel. On
 * connect it gets the renderer from the COM pointer, subscribes to updateData and builds the
 * channel sliders. Each later event rebuilds them from OutputChannelCount and the Volumes table. A
 * moved slider writes to the renderer's MasterVolume or to Volumes.setVolume by channel index. The
 * page then calls SaveDependantToRegistry with the input and output channel counts, if both
 * formats exist.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Sonic;
using DirectShow.BaseClasses;
using NAudio.Gui;
using System.Drawing;

namespace MultichannelAsioRenderer.GUI
{
    [Guid("D7F65996-ACB0-40A8-AE14-69AA8613CF8C")]
    [ComVisible(true)]    
    public partial class VolumeForm : BasePropertyPage, IUpdateData
    {
        private MultichannelAsioRenderer asioRenderer = null;
        /// <summary>
        /// sliders[i] belongs to output channel i. volumeChanged relies on this order to turn a
        /// sender back into a channel number.
        /// </summary>
        private VolumeSlider[] sliders;
        private int channels;
        /// <summary>
        /// Held by updateData while it tears down and rebuilds the channel controls.
        /// </summary>
        object syncObject = new object();

        public VolumeForm()
        {
            InitializeComponent();
        }

        ~VolumeForm()
        {
        }

        public void updateData(object sender, MultichannelAsioRendererEventArgs e)
        {
            // Reposts calls from other threads to the UI thread. It does nothing once the form is
            // disposed, since BeginInvoke needs a live handle.
            if (this.InvokeRequired)
            {
                if (this.IsDisposed)
                {
                    return;
                }
                this.BeginInvoke(new MethodInvoker(delegate{
                    updateData(sender, e);
                }));
                return;
            } 
            lock (syncObject)
            {
                // Walks backwards so that each removal does not shift controls not yet visited.
                // Only generated "Channel" labels and sliders other than masterVolume are removed,
                // so label1 and the master slider stay.
                for(int i = this.Controls.Count-1; i >=0;--i)
                {
                    Control c = this.Controls[i];
                    if(c is Label && c.Text.StartsWith("Channel"))
                    {
                        this.Controls.Remove(c);
                        c.Dispose();
                    }
                    if(c is VolumeSlider && !c.Name.Equals("masterVolume"))
                    {
                        this.Controls.Remove(c);
                        c.Dispose();
                    }
                }
                this.SuspendLayout();
                // The new count replaces the old one, so after a format change the page shows
                // exactly the current channels.
                channels = this.asioRenderer.OutputChannelCount;
                sliders = new VolumeSlider[channels];
                for (int i = 0; i < channels; i++)
                {
                    VolumeSlider s = new VolumeSlider();
                    Label l = new Label();
                    l.Text = "Channel "+(i+1);
                    sliders[i] = s;
                    // Three columns 200 px apart and rows 40 px apart, each label 15 px above its
                    // slider. For example, i = 4 gives column 1, row 1: label at (220, 100) and
                    // slider at (220, 115).
                    l.Location = new Point(20+(i%3)*200, 60 + ((i/3)*40));
                    s.Location = new Point(20 + (i % 3) * 200, 75 + ((i / 3) * 40));                    
                    s.Size = new Size(160, 15);
                    // With no Volumes table, every channel slider starts at 0.
                    if (this.asioRenderer.Volumes != null)
                    {
                        s.Volume = (float)this.asioRenderer.Volumes.getVolume(i);
                    }
                    else
                    {
                        s.Volume = 0.0F;
                    }
                    l.Height = 15;
                    s.VolumeChanged += new EventHandler(this.volumeChanged);
                    this.Controls.Add(l);
                    this.Controls.Add(s);
                }
                this.ResumeLayout(false);
                this.PerformLayout();
                // The master slider is not rebuilt, only refreshed from the renderer.
                this.masterVolume.Volume = this.asioRenderer.MasterVolume;
            }
            
        }

        public override HRESULT OnActivate()
        {
            return base.OnActivate();
        }

        public override HRESULT OnConnect(IntPtr pUnknown)
        {
            this.asioRenderer = (MultichannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);
            asioRenderer.updateData += new EventHandler<MultichannelAsioRendererEventArgs>(updateData);
            // Builds the sliders once at connect. The handler ignores both arguments.
            updateData(null, null);
            return COMHelper.NOERROR;
        }

        public override Sonic.HRESULT OnDisconnect()
        {
            // The frame lets the page go: the renderer no longer calls it.
            if (this.asioRenderer != null)
            {
                this.asioRenderer.updateData -= new EventHandler<MultichannelAsioRendererEventArgs>(updateData);
            }
            return base.OnDisconnect();
        }    
   
        private void masterVolume_VolumeChanged(object sender, EventArgs e)
        {           
            VolumeSlider slider = (VolumeSlider)sender;
            this.asioRenderer.MasterVolume = slider.Volume;
            if (this.asioRenderer != null && this.asioRenderer.InputWaveFormat != null && this.asioRenderer.OutputWaveFormat != null)
                this.asioRenderer.Data.SaveDependantToRegistry(
                    this.asioRenderer.InputWaveFormat.Channels, this.asioRenderer.OutputWaveFormat.Channels);            
        }

        private void volumeChanged(object sender, EventArgs e)
        {           
            VolumeSlider slider = (VolumeSlider)sender;
            // IndexOf returns -1 for a sender not in the current array. In that case the volume
            // write is skipped, but the save below still runs.
            int channel = Array.IndexOf(sliders, slider);
            if (channel >= 0)
            {
                if (this.asioRenderer.Volumes != null)
                {
                    this.asioRenderer.Volumes.setVolume(channel, slider.Volume);
                }
            }
            if (this.asioRenderer != null && this.asioRenderer.InputWaveFormat != null && this.asioRenderer.OutputWaveFormat != null)
                this.asioRenderer.Data.SaveDependantToRegistry(
                    this.asioRenderer.InputWaveFormat.Channels, this.asioRenderer.OutputWaveFormat.Channels);
        }
    }
}
