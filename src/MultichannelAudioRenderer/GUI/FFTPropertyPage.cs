/*
 * Shows a live spectrum of the renderer's audio as a COM-visible DirectShow property page.
 * OnConnect turns the IUnknown back into the managed renderer and subscribes to its updateData
 * event. Each event is moved onto the UI thread and reruns OnActivate, which attaches the viewer's
 * updateFFTData handler to the renderer's DSPProvider fftCalculated event. The FFT data therefore
 * flows straight from the DSP provider into the viewer and never through this page. OnDisconnect
 * detaches both handlers.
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
    [ComVisible(true), Guid("56F4E96B-D101-4de8-BC48-8C4311C9C8C5")]
    public class FFTPropertyPage : BasePropertyPage
    {
        private Label label1;
        private MultichannelAudioRenderer audioRenderer;
        private System.ComponentModel.IContainer components;
        private SpectrumBarViewer spectrumBarViewer1;

        public FFTPropertyPage()
        {
            InitializeComponent();
        }

        public override HRESULT OnActivate()
        {
            // When there is no DSPProvider yet, nothing is attached here; a later updateData call
            // reruns this method and attaches the handler then.
            if (audioRenderer != null && audioRenderer.DSPProvider != null)
            {
                // Removing before adding leaves exactly one subscription however often the page is
                // activated, because removing a handler that is not attached does nothing.
                audioRenderer.DSPProvider.fftCalculated -= spectrumBarViewer1.updateFFTData;
                audioRenderer.DSPProvider.fftCalculated += spectrumBarViewer1.updateFFTData;
            }

            return base.OnActivate();
        }

        public void updateData(object sender, MultichannelAudioRendererEventArgs e)
        {
            // Renderer events can arrive on other threads; BeginInvoke queues the call on the
            // page's thread without blocking the thread that raised the event.
            if (this.InvokeRequired)
            {
                // BeginInvoke throws on a disposed control, so late events are dropped.
                if (this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke((MethodInvoker) (() => {updateData(sender, e);}));

                return;
            }


            // Reuses OnActivate so that a newly created DSPProvider gets hooked to the viewer.
            this.OnActivate();
        }

        public override HRESULT OnConnect(IntPtr pUnknown)
        {
            // Throws InvalidCastException if the object behind pUnknown is not the managed
            // renderer.
            audioRenderer = (MultichannelAudioRenderer) Marshal.GetObjectForIUnknown(pUnknown);

            audioRenderer.updateData += updateData;
            
            return COMHelper.NOERROR;
        }

        public override HRESULT OnDisconnect()
        {
            // The frame lets the page go: neither the renderer nor its spectrum calls it any more.
            if (audioRenderer != null)
            {
                audioRenderer.updateData -= updateData;
                if (audioRenderer.DSPProvider != null)
                    audioRenderer.DSPProvider.fftCalculated -= spectrumBarViewer1.updateFFTData;
            }
            return base.OnDisconnect();
        }


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.spectrumBarViewer1 = new SpectrumBarViewer();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "FFT-Spectrum";
            // 
            // spectrumBarViewer1
            // 
            this.spectrumBarViewer1.BackColor = System.Drawing.Color.White;
            this.spectrumBarViewer1.Location = new System.Drawing.Point(30, 35);
            this.spectrumBarViewer1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.spectrumBarViewer1.Name = "spectrumBarViewer1";
            this.spectrumBarViewer1.Size = new System.Drawing.Size(494, 177);
            this.spectrumBarViewer1.TabIndex = 1;
            // 
            // FFTPropertyPage
            // 
            this.ClientSize = new System.Drawing.Size(557, 244);
            this.Controls.Add(this.spectrumBarViewer1);
            this.Controls.Add(this.label1);
            this.Name = "FFTPropertyPage";
            this.Text = "Spectrum Analyzer";
            this.Title = "Spectrum Analyzer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Designer components are released only on an explicit Dispose, not from the
            // finalizer.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        ~FFTPropertyPage()
        {
        } 
    }
}
