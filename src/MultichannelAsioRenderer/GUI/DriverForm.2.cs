/*
 * Shows the ASIO output driver in use and the renderer's output and input formats, and lets the
 * user pick another driver. OnConnect takes the renderer from the COM pointer, subscribes
 * updateData to its update event, binds the combo box to the driver names and selects the current
 * one. updateData copies the channel counts, sample rates, sample formats and last error message
 * into the labels.
 */
using System;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using DirectShow.BaseClasses;
using Sonic;
using NAudio.Wave;
using NAudio.Wave.Asio;
using NAudio;
using System.Linq;

namespace MultiChannelAsioRenderer.GUI
{
    [ComVisible(true), Guid("2FDF8EF4-D33E-4F75-A755-719E0E75E5C4")]
    public partial class DriverForm : BasePropertyPage
    {
        public DriverForm()
        {
            InitializeComponent();
        }

        ~DriverForm()
        {
        }


        /// <summary>
        /// Formats a sample description as the bit depth, plus " Float" when the format is IEEE
        /// float, whether declared directly or as an Extensible subformat. For example, 32-bit
        /// IeeeFloat gives "32 Float" and 24-bit PCM gives "24".
        /// </summary>
        public string getSampleFormatString(WaveFormat wf)
        {
            string sampleFmt = wf.BitsPerSample.ToString();
            if (wf.Encoding == WaveFormatEncoding.Extensible)
            {
               if ((((WaveFormatExtensible)wf).SubFormat == NAudio.Dmo.AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT))
               {
                   sampleFmt += " Float";
               }
            }
            else if (wf.Encoding == WaveFormatEncoding.IeeeFloat)
                {
                    sampleFmt += " Float";
                }
            return sampleFmt;
        }

        public void updateData(object sender, MultiChannelASioRendererEventArgs e)
        {
            if (this.InvokeRequired)
            {
                if (IsDisposed) return;
                // BeginInvoke queues the update without blocking the thread that raised the event.
                this.BeginInvoke(new MethodInvoker(() => updateData(sender, e)));
                return;
            }
            labelChannels.Text = asioRenderer.OutputChannelCount.ToString();
            messageLabel.Text = asioRenderer.LastErrorMessage;
            // Format labels change only when a format is known; otherwise they keep their earlier
            // text.
            if (asioRenderer.OutputWaveFormat != null)
            {
                labelSampleRate.Text = asioRenderer.OutputWaveFormat.SampleRate.ToString();

                string sampleFmt = getSampleFormatString(asioRenderer.OutputWaveFormat);
                // Appends the first output channel's ASIO sample type by its enum name, giving for
                // example "32 (Int32LSB)".
                if (asioRenderer.asioOut != null  && asioRenderer.asioOut.Driver !=null && asioRenderer.asioOut.Driver.Capabilities != null 
                    && asioRenderer.asioOut.Driver.Capabilities.OutputChannelInfos.Count() > 0)
                {
                    AsioSampleType type = asioRenderer.asioOut.Driver.Capabilities.OutputChannelInfos[0].type;
                    sampleFmt += " (" + type.ToString("F") + ")";
                }


                labelBitsPerSample.Text = sampleFmt;
            }

            if (asioRenderer.InputWaveFormat != null)
            {
                labelInputChannels.Text = asioRenderer.InputWaveFormat.Channels.ToString();
                labelInputSampleRate.Text = asioRenderer.InputWaveFormat.SampleRate.ToString();
                labelInputBitsPerSample.Text = getSampleFormatString(asioRenderer.InputWaveFormat);
            }
        }

        public override HRESULT OnConnect(IntPtr pUnknown)
        {
            asioRenderer = (MultiChannelAsioRenderer)Marshal.GetObjectForIUnknown(pUnknown);
         
           
            asioRenderer.updateAsioData += updateData;
            comboBox1.DataSource = asioRenderer.ASIODriverNames;
            comboBox1.Text = asioRenderer.ASIODriverName;
            // The handler is attached only after the data source and text are set, so filling the
            // list does not write a driver name back to the renderer.
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);

            updateData(null, null);

            
            return COMHelper.NOERROR;
        }

        void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The name is assigned only when none is set or the selection differs, so reselecting
            // the current driver does nothing.
            if (asioRenderer.ASIODriverName == null)
            {
                asioRenderer.ASIODriverName = comboBox1.Text;
            }
            else if (!asioRenderer.ASIODriverName.Equals(comboBox1.Text))
            {
                asioRenderer.ASIODriverName = comboBox1.Text;
            }

        }
    }
}
