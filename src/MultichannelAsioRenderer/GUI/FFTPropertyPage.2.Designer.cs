using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using DirectShow.BaseClasses;
using Sonic;
using MultiChannelPlay;
using NAudio.Wave;
using NAudio.Wave.Asio;
using NAudio;
namespace MultiChannelAsioRenderer.GUI
{
    [ComVisible(true), Guid("56F4E96B-D101-4de8-BC48-8C4311C9C8C5")]
    public partial class FFTPropertyPage : BasePropertyPage
    {
        private System.Windows.Forms.Label label1;
        private MultiChannelAsioRenderer asioRenderer = null;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private MultiChannelPlay.SpectrumBarViewer spectrumBarViewer1;
 
        public FFTPropertyPage()
        {
            InitializeComponent();
        }

        ~FFTPropertyPage()
        {
        }

        public override HRESULT OnActivate()
        {
            if (asioRenderer != null && asioRenderer.DSPProvider != null)
            {
                asioRenderer.DSPProvider.fftCalculated -= spectrumBarViewer1.updateFFTData;
                asioRenderer.DSPProvider.fftCalculated += spectrumBarViewer1.updateFFTData;
            }
            return base.OnActivate();
        }

        public void updateData(object sender, MultiChannelASioRendererEventArgs e)
        {
            if (this.InvokeRequired)
            {
                if (IsDisposed) return;
                this.BeginInvoke(new MethodInvoker(() => updateData(sender, e)));
                return;
            }
            OnActivate();
        }

        public override HRESULT OnConnect(IntPtr pUnknown)
        {
            asioRenderer = (MultiChannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);   
            asioRenderer.updateAsioData += updateData;
            
            return COMHelper.NOERROR;

           
        }

        public override HRESULT OnDisconnect()
        {
            // The frame lets the page go: neither the renderer nor its spectrum calls it any more.
            if (asioRenderer != null)
            {
                asioRenderer.updateAsioData -= updateData;
                if (asioRenderer.DSPProvider != null)
                    asioRenderer.DSPProvider.fftCalculated -= spectrumBarViewer1.updateFFTData;
            }
            return base.OnDisconnect();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.spectrumBarViewer1 = new MultiChannelPlay.SpectrumBarViewer();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(74, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "FFT-Specturm";
            // 
            // spectrumBarViewer1
            // 
            this.spectrumBarViewer1.BackColor = System.Drawing.Color.White;
            this.spectrumBarViewer1.Location = new System.Drawing.Point(30, 25);
            this.spectrumBarViewer1.Name = "spectrumBarViewer1";
            this.spectrumBarViewer1.Size = new System.Drawing.Size(494, 150);
            this.spectrumBarViewer1.TabIndex = 1;
            // 
            // FFTPropertyPage
            // 
            this.ClientSize = new System.Drawing.Size(557, 201);
            this.Controls.Add(this.spectrumBarViewer1);
            this.Controls.Add(this.label1);
            this.Name = "FFTPropertyPage";
            this.Text = "Spectrum Analyzer";
            Title = "Spectrum Analyzer";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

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
    }
}
