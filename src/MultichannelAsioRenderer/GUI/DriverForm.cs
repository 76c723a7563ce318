/*
 * A DirectShow property page that shows the output driver, channel counts, sample rates and sample
 * formats of the connected renderer, and lets the user change the driver, desired output rate,
 * resampling quality, gain control and maximum gain held by the AudioAdapter singleton. OnConnect
 * gets the renderer from the COM pointer, subscribes updateData to its event, binds the driver
 * list and then refreshes once. OnDisconnect unsubscribes and clears the renderer. updateData
 * repopulates every control from the adapter and renderer, while the control handlers write
 * straight back into the adapter.
 */
using NAudio.Wave;
using System;
using System.Windows.Forms;

namespace MultichannelAsioRenderer.GUI
{
	using System.Runtime.InteropServices;

	[ComVisible(true), Guid("44ADECC1-3118-4A24-B056-09982F8C4BB5")]
	public partial class DriverForm : DirectShow.BaseClasses.BasePropertyPage, IUpdateData
	{
		/// <summary>
		/// Set by OnConnect and cleared by OnDisconnect; updateData shows nothing while it is null.
		/// </summary>
		private MultichannelAsioRenderer audioRenderer;

		public DriverForm()
			: base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Builds the bit depth, adding " Float" for IEEE float data: for example, 32-bit float
		/// gives "32 Float" and 16-bit PCM gives "16".
		/// </summary>
		public String getSampleFormatString(WaveFormat wf)
		{
			String sampleFormat = wf.BitsPerSample.ToString();
			if (wf.Encoding == WaveFormatEncoding.Extensible)
			{
				// For extensible formats the SubFormat GUID, not the Encoding tag, tells float
				// data from integer data.
				WaveFormatExtensible wfx = (WaveFormatExtensible)wf;
				if (wfx.SubFormat.Equals(NAudio.Dmo.AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT))
				{
					sampleFormat += " Float";
				}
			}
			else if (wf.Encoding == WaveFormatEncoding.IeeeFloat)
			{
				sampleFormat += " Float";
			}
			return sampleFormat;
		}

		#region IUpdateData Members

		public void updateData(Object sender, MultichannelAsioRendererEventArgs e)
		{
			// The renderer's event may fire on another thread, so the call is posted to the
			// control's thread and handled there.
			if (this.InvokeRequired)
			{
				if (this.IsDisposed) return;
				this.BeginInvoke(new MethodInvoker(delegate() { this.updateData(sender, e); }));
				return;
			}
			// A refresh queued before the page disconnected has no renderer left to show.
			if (audioRenderer == null) return;

			comboBox1.Text = AudioAdapter.Instance.DriverName;
			instanceLabel.Text = AudioAdapter.Instance.HintText;

			// A desired rate of 0 means automatic and selects item 0. Other rates select the item
			// with matching text, so 48000 selects "48000". Changing the selection raises the
			// sample-rate handler, which passes the same rate back to the adapter.
			if (AudioAdapter.Instance.DesiredOutputSampleRate == 0)
			{
				comboBoxOutputSamplerate.SelectedIndex = 0;
			}
			else
			{
				comboBoxOutputSamplerate.Text = AudioAdapter.Instance.DesiredOutputSampleRate.ToString();
			}

			labelChannels.Text = audioRenderer.OutputChannelCount.ToString();
			messageLabel.Text = audioRenderer.LastErrorMessage;

			// When no format is known yet, these labels keep their previous text.
			if (audioRenderer.OutputWaveFormat != null)
			{
				labelSampleRate.Text = audioRenderer.OutputWaveFormat.SampleRate.ToString();
				String sampleFormat = getSampleFormatString(audioRenderer.OutputWaveFormat);

				labelBitsPerSample.Text = sampleFormat;
			}

			if (audioRenderer.InputWaveFormat != null)
			{
				labelInputChannels.Text = audioRenderer.InputWaveFormat.Channels.ToString();
				labelInputSampleRate.Text = audioRenderer.InputWaveFormat.SampleRate.ToString();
				labelInputBitsPerSample.Text = getSampleFormatString(audioRenderer.InputWaveFormat);
			}

			// Setting Checked or Value raises the matching changed handler only when the value
			// differs, and that handler stores the same value back.
			this.hqResamplingMode.Checked = AudioAdapter.Instance.HqResamplingMode;

			this.agcMode.Checked = AudioAdapter.Instance.AutomaticGainControl;
			// The gain must lie between 0 and 1.5, the control's Minimum and Maximum, or
			// NumericUpDown rejects it.
			this.maxAgc.Value = (decimal)AudioAdapter.Instance.MaxGainValue;
			
			this.Invalidate();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// The handler for a new driver selection is attached only after DataSource and Text are
		/// set. This keeps the list binding and the preselection of the current driver from
		/// switching drivers.
		/// </summary>
		public override Sonic.HRESULT OnConnect(IntPtr pUnknown)
		{
			audioRenderer = (MultichannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);
			audioRenderer.updateData += new EventHandler<MultichannelAsioRendererEventArgs>(updateData);

			if (AudioAdapter.Instance.DriverList != null)
				comboBox1.DataSource = AudioAdapter.Instance.DriverList;

			comboBox1.DisplayMember = "DeviceNameType";
			comboBox1.Text = AudioAdapter.Instance.DriverName;

			comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);

			instanceLabel.Text = "This is instance: " + audioRenderer.Data.InstanceNumber.ToString();

			// updateData ignores its arguments, so null is enough for the first fill.
			updateData(null, null);

			return Sonic.COMHelper.NOERROR;
		}

		/// <summary>
		/// Removing the handler with a new delegate works because delegates compare equal by target
		/// and method. After this, any refresh that is still queued finds a null renderer and
		/// returns.
		/// </summary>
		public override Sonic.HRESULT OnDisconnect()
		{
			if (audioRenderer != null)
			{
				audioRenderer.updateData -= new EventHandler<MultichannelAsioRendererEventArgs>(updateData);
				audioRenderer = null;
				GC.Collect();
			}


			return base.OnDisconnect();
		}


		#endregion

		/// <summary>
		/// When no driver is set yet, the first pick is stored and the handler returns without a
		/// refresh. Later picks switch drivers only when the text differs, and a refresh always
		/// follows.
		/// </summary>
		private void comboBox1_SelectedIndexChanged(Object sender, EventArgs e)
		{
			if (AudioAdapter.Instance.DriverName == null)
			{
				AudioAdapter.Instance.setDriverName(comboBox1.Text, updateRendererDriver: true);
				return;
			}

			if (!AudioAdapter.Instance.DriverName.Equals(comboBox1.Text))
			{
				AudioAdapter.Instance.setDriverName(comboBox1.Text, updateRendererDriver: true);
			}

			updateData(null, null);
		}

		/// <summary>
		/// "Automatic" maps to 0; every other item is a plain number such as "44100".
		/// </summary>
		private void comboBoxOutputSamplerate_SelectedIndexChanged(Object sender, EventArgs e)
		{
			if (comboBoxOutputSamplerate.Text.Equals("Automatic", StringComparison.InvariantCultureIgnoreCase))
				AudioAdapter.Instance.SetDesiredOutputSampleRate(0, updateRendererSampleRate: true);
			else
				AudioAdapter.Instance.SetDesiredOutputSampleRate(Int32.Parse(comboBoxOutputSamplerate.Text), updateRendererSampleRate: true);
		}

		/// <summary>
		/// When no renderer is streaming, the driver is stopped and disposed before its control
		/// panel opens; otherwise the panel opens while it runs. The result goes to the renderer.
		/// </summary>
		private void buttonOpenControlPanel_Click(object sender, EventArgs e)
		{
			if (!AudioAdapter.Instance.IsAnyRendererStreaming)
			{
				AudioAdapter.Instance.StopStreaming();
				AudioAdapter.Instance.DisposeDriver();
			}

			RendererError returnValue = AudioAdapter.Instance.OpenDeviceControlPanel();

			if (audioRenderer != null)
				audioRenderer.processUpdateData(returnValue);
		}

        private void hqResamplingMode_CheckedChanged(object sender, EventArgs e)
        {
            AudioAdapter.Instance.HqResamplingMode = this.hqResamplingMode.Checked;
        }

		private void agcMode_CheckedChanged(object sender, EventArgs e)
		{
			AudioAdapter.Instance.AutomaticGainControl = this.agcMode.Checked;
		}

		/// <summary>
		/// Clamps the gain to the range 0 to 1.5 before storing it: 1.7 would become 1.5.
		/// </summary>
		private void maxAgc_ValueChanged(object sender, EventArgs e)
		{
			if (maxAgc.Value < 0)
				maxAgc.Value = 0;
			if ((float)maxAgc.Value > 1.5f)
				maxAgc.Value = 1.5m;

			AudioAdapter.Instance.MaxGainValue = (float)maxAgc.Value;
		}
	}
}
