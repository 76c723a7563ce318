using NAudio.Wave;
using System;
using System.Drawing;
using System.Windows.Forms;
using MultiChannelPlay;

namespace MultichannelAsioRenderer.GUI
{
	using System.Runtime.InteropServices;

	partial class FFTPropertyPage : DirectShow.BaseClasses.BasePropertyPage, IUpdateData
	{
		private System.ComponentModel.IContainer components = null;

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

		private System.Windows.Forms.Label label1;
		private MultichannelAsioRenderer audioRenderer;
		private SpectrumBarViewer spectrumBarViewer1;


		public override Sonic.HRESULT OnActivate()
		{
			if(audioRenderer != null && audioRenderer.DSPProvider != null)
			{
				audioRenderer.DSPProvider.fftCalculated -= new EventHandler<FftEventArgs>(spectrumBarViewer1.updateFFTData);
				audioRenderer.DSPProvider.fftCalculated += new EventHandler<FftEventArgs>(spectrumBarViewer1.updateFFTData);
			}
			
			return base.OnActivate();
		}

		public void updateData(Object sender, MultichannelAsioRendererEventArgs e)
		{
			if (this.InvokeRequired)
			{
				if (this.IsDisposed) return;
				this.BeginInvoke(new MethodInvoker(delegate() { this.updateData(sender, e); }));
				return;
			}
			OnActivate();
		}

		#region Overrides

		public override Sonic.HRESULT OnConnect(IntPtr pUnknown)
		{
			audioRenderer = (MultichannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);
			audioRenderer.updateData += new EventHandler<MultichannelAsioRendererEventArgs>(updateData);

			return Sonic.COMHelper.NOERROR;
		}

		public override Sonic.HRESULT OnDisconnect()
		{
			// The frame lets the page go: neither the renderer nor its spectrum calls it any more.
			if (audioRenderer != null)
			{
				audioRenderer.updateData -= new EventHandler<MultichannelAsioRendererEventArgs>(updateData);
				if (audioRenderer.DSPProvider != null)
					audioRenderer.DSPProvider.fftCalculated -= new EventHandler<FftEventArgs>(spectrumBarViewer1.updateFFTData);
			}
			return base.OnDisconnect();
		}
		#endregion
	}
}
