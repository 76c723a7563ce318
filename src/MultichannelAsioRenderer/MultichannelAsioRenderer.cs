/*
 * Implements a DirectShow audio renderer filter with one input pin. It accepts PCM or IEEE float
 * audio, turns each media sample into per-channel float buffers and hands them to the shared
 * AudioAdapter singleton, which drives the output device. CheckMediaType validates the format,
 * creates the per-filter renderer data if needed and registers it with the adapter, and
 * CompleteConnect then selects a driver. Run shifts the start time back by PREBUFFER. Each sample
 * then passes through ScheduleSample and TimeSample, where its timestamps are rescaled for the
 * playback rate and the audio delay, and then through DoRenderSample into FillBuffer, which writes
 * it at its start time plus PREBUFFER so both offsets cancel. RateMatch steers the resamplers'
 * playback rate from the gap between read position and stream time. The remaining members map
 * IBasicAudio volume and balance onto linear gains and forward configuration calls to the renderer
 * data or the adapter, recording the last error code and message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Security;
using Utilities;
using NAudio.Wave;
using DirectShow;
using DirectShow.BaseClasses;
using MultichannelAsioRenderer.GUI;
using MultichannelAsioRenderer.SampleProvider;
using System.IO;
using System.Linq.Expressions;

namespace MultichannelAsioRenderer
{
    using System;
    using System.Threading;
    using DirectShow.BaseClasses;
    using Sonic;

    /// <summary>
    /// COM registration data for the filter: the class GUID and ProgId, the merit and category used
    /// by AMovieSetup, and the property page forms the filter exposes, listed in order.
    /// </summary>
    [ComVisible(true)]
    [ProgId("JALLENIA Multichannel Asio Renderer")]
    [Guid("205F9417-8EEF-40B4-91CF-C7C6A96936EF")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [AMovieSetup
    (
        "JALLENIA Multichannel Asio Renderer", (Merit)(0x007fffff),
        "E0F158E1-CB04-11d0-BD4E-00A0C911CE86"
    )]
    [PropPageSetup
    (
        typeof(DriverForm),
        typeof(FFTPropertyPage),
        typeof(VolumeForm),
        typeof(ChannelMappingForm),
        typeof(VirtualSpeakerForm),
        typeof(LicenseForm),
        typeof(AboutForm)
    )]
    public class MultichannelAsioRenderer :
        BaseRendererFilter,
        IBaseFilter,
        IMediaFilter,
        IPersist,
        IBasicAudio,
        IAMFilterMiscFlags,
        IMultichannelAsioRenderer
    {
        /// <summary>
        /// Shared by every instance because it is static; -1 means unset. In this class it is
        /// assigned only in Run, from the adapter's ClockTime, the first time Run finds it still at
        /// -1.
        /// </summary>
        public static long renderStartTime = -1;
        /// <summary>
        /// Target of GetTime, AdviseTime, AdvisePeriodic and Unadvise; while it is null those
        /// methods return NOERROR with zeroed outputs.
        /// </summary>
        private DsReferenceClock refClock;
        const uint WAVE_FORMAT_PCM = 1;
        /// <summary>
        /// Per-filter state (inputs, formats, volumes, DSP provider). It is created in the
        /// constructor, disposed and nulled by JoinFilterGraph when the filter leaves a graph, and
        /// recreated by CheckMediaType.
        /// </summary>
        private IRendererData rendererData;
        /// <summary>
        /// Deinterleave scratch arrays reused across FillBuffer calls, one per channel; the outer
        /// array is replaced only when it has fewer entries than the current channel count.
        /// </summary>
        private float[][] channelBuffer;
        /// <summary>
        /// The start time Run received, before PREBUFFER was subtracted from it.
        /// </summary>
        private long originalTStart;

        /// <summary>
        /// Binds the Windows avrt.dll call that registers the calling thread with the multimedia
        /// class scheduler under the given task name and returns a task index.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("avrt.dll", EntryPoint = "AvSetMmThreadCharacteristics")]
        private static extern int AvSetMmThreadCharacteristics([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.String TaskName, out System.UInt32 TaskIndex);

        /// <summary>
        /// Resampling provider over a looping buffered source, rebuilt by RegisterBuffers at the
        /// input sample rate; FillBuffer mixes its output into every channel when the license check
        /// fails.
        /// </summary>
        private IDSPSampleProvider noValidLicense = null;
        /// <summary>
        /// Together with lastErrorMessage, set by processUpdateData and the configuration methods;
        /// the message is always the code's ToText when an error is recorded.
        /// </summary>
        private RendererError lastErrorCode = RendererError.NoError;
        private string lastErrorMessage = "";
        private double lastStartTime = 0;
        /// <summary>
        /// True between BeginFlush and EndFlush; while set, OnReceiveFirstSample and DoRenderSample
        /// drop samples instead of buffering them.
        /// </summary>
        private bool isFlushing = false;
        /// <summary>
        /// Set by RateMatch while paused, so that the first RateMatch after playback resumes
        /// resynchronises the inputs exactly once.
        /// </summary>
        private bool syncRateMatching = false;

        /// <summary>
        /// Mirrors the paused field written by PauseDSP; it starts true, so it stays true until Run
        /// calls PauseDSP(false).
        /// </summary>
        public bool Paused { get { return paused; } }
        public long OriginalTStart { get { return originalTStart; } }

        /// <summary>
        /// Raised by processUpdateData on a thread-pool thread, so handlers must not assume they
        /// run on the filter's thread.
        /// </summary>
        public event EventHandler<MultichannelAsioRendererEventArgs> updateData;

        public IRendererData Data { get { return rendererData; } }
        public string LastErrorMessage { get { return lastErrorMessage; } }
        public RendererError LastErrorCode { get { return lastErrorCode; } }

        /// <summary>
        /// Stored in the renderer data, not here: the getter yields null and the setter does
        /// nothing while rendererData is null.
        /// </summary>
        public WaveFormat InputWaveFormat
        {
            get { return Data == null ? null : Data.InputWaveFormat; }
            set
            {
                if (Data != null)
                {
                    Data.InputWaveFormat = value;
                }
            }
        }

        /// <summary>
        /// Comes from the shared adapter, so every renderer instance reports the same output
        /// format.
        /// </summary>
        public WaveFormat OutputWaveFormat { get { return AudioAdapter.Instance.OutputWaveFormat; } }
        public VolumeProcessor Volumes { get { return Data == null ? null : Data.Volumes; } }
        public VirtualSpeakerRoom SpeakerRoom { get { return Data == null ? null : Data.SpeakerRoom; } }
        public DSPSampleProvider DSPProvider { get { return Data == null ? null : Data.DSPProvider; } }
        public int OutputChannelCount { get { return AudioAdapter.Instance.OutputChannelCount; } }
        /// <summary>
        /// Builds a new list on every read, so callers can modify the result without touching the
        /// adapter's collection.
        /// </summary>
        public List<AudioOutputDevice> DriverList { get { return AudioAdapter.Instance.DriverList.ToList(); } }

        /// <summary>
        /// Reads 1.0 (unity gain) when there is no renderer data; a write without renderer data is
        /// only logged and then lost.
        /// </summary>
        public float MasterVolume
        {
            get
            {
                if (Data != null)
                {
                    return Data.MasterVolume;
                }
                return 1.0f;
            }
            set
            {
                if (Data != null)
                {
                    Data.MasterVolume = value;
                    return;
                }
                AudioAdapter.Instance._LOGSRV.SendString("Volume not set!!!!!!!!!");
            }
        }

        /// <summary>
        /// Used by put_Balance and get_Balance; reads 1.0 and ignores writes while rendererData is
        /// null, as RightVolume does.
        /// </summary>
        public float LeftVolume
        {
            get
            {
                if (Data == null)
                {
                    return 1.0f;
                }
                return Data.LeftVolume;
            }
            set
            {
                if (Data != null)
                {
                    Data.LeftVolume = value;
                }
            }
        }

        public float RightVolume
        {
            get
            {
                if (Data == null)
                {
                    return 1.0f;
                }
                return Data.RightVolume;
            }
            set
            {
                if (Data != null)
                {
                    Data.RightVolume = value;
                }
            }
        }

        #region Constructor
        /// <summary>
        /// Registers the constructing thread with the scheduler as a "Playback" task, discarding
        /// the result and task index, then creates the renderer data that the property accessors
        /// read.
        /// </summary>
        public MultichannelAsioRenderer() : base("JALLENIA Multichannel Asio Renderer Filter")
        {
            AudioAdapter.Instance._LOGSRV.SendString("* Create Renderer. *");

            uint taskIndex = 0;

            AvSetMmThreadCharacteristics("Playback", out taskIndex);

            rendererData = RendererData.Create(this);
        }

        ~MultichannelAsioRenderer()
        {
        }
        #endregion

        /// <summary>
        /// Determines if the filter is active. An inactive filter will process no samples. So the Receive and ReceiveCanBlock methods will return S_FALSE after which the caller (the IPin) will not call these methods for the next sample.
        /// </summary>
        /// <returns>TRUE if active FALSE if not.</returns>
        public override int Active()
        {
            // Defers entirely to the base class, whose result decides whether samples are
            // received.
            return base.Active();
        }

        /// <summary>
        /// Called at the end of IBaseFilterImpl::Register() and IBaseFilterImpl::Unregister(). Typically, it simply call ExitProcess() to make sure that the server process releases the library.
        /// </summary>
        /// <param name="hr">Helper class for dealing with HRESULTs.</param>
        /// <param name="_reginfo">A struct that holds registration info compatible with IFilterMapper2.RegisterFilter method.</param>
        /// <param name="_mapper2">IFilterMapper2 instance used to register the filter.</param>
        /// <returns>In the managed filter code this method always returns 0.</returns>
        protected override int AfterInstall(HRESULT hr, ref RegFilter2 _reginfo, ref IFilterMapper2 _mapper2)
        {
            // After the base class registers the filter, stops the adapter's log service and ends
            // the Windows Forms application loop; it returns 0 whatever hr holds.
            base.AfterInstall(hr, ref _reginfo, ref _mapper2);
            AudioAdapter.Instance._LOGSRV.Stop();
            System.Windows.Forms.Application.Exit();
            return 0;
        }

        /// <summary>
        /// Mirror of AfterInstall for unregistration: base work first, then the log service stops
        /// and the Forms loop exits.
        /// </summary>
        protected override int AfterUninstall(HRESULT hr, ref IFilterMapper2 _mapper2)
        {
            base.AfterUninstall(hr, ref _mapper2);
            AudioAdapter.Instance._LOGSRV.Stop();
            System.Windows.Forms.Application.Exit();
            return 0;
        }

        /// <summary>
        /// Writes an AppID value under the filter's CLSID key and an empty DllSurrogate value under
        /// that AppID key; an empty DllSurrogate tells COM to host the DLL in the system's default
        /// surrogate process. Any exception is caught, so the method returns normally whether or
        /// not the keys were written.
        /// </summary>
        public static void RegisterCOM(Type t)
        {
            // The same fixed AppID GUID appears in UnregisterCOM, so both methods address the same
            // registry key.
            Guid DllSurrogateGuid = new Guid("85C60804-D404-42EE-833D-E039863FE253");
            // The class GUID is read from the type's GuidAttribute and wrapped in braces to match
            // the registry's CLSID key format.
            GuidAttribute attr = TypeDescriptor.GetAttributes(t)[typeof(GuidAttribute)] as GuidAttribute;
            string CLSID = "{" + attr.Value + "}";
            string AppID = "{" + DllSurrogateGuid.ToString() + "}";
            try
            {
                Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(String.Format("CLSID\\{0}", CLSID)).SetValue("AppID", AppID);
                Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(String.Format("AppID\\{0}", AppID)).SetValue("DllSurrogate", "");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes both key trees written by RegisterCOM; as there, exceptions are caught, so a
        /// missing key does not surface.
        /// </summary>
        public static void UnregisterCOM(Type t)
        {
            Guid DllSurrogateGuid = new Guid("85C60804-D404-42EE-833D-E039863FE253");
            GuidAttribute attr = TypeDescriptor.GetAttributes(t)[typeof(GuidAttribute)] as GuidAttribute;
            string CLSID = "{" + attr.Value + "}";
            string AppID = "{" + DllSurrogateGuid.ToString() + "}";
            try
            {
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(String.Format("CLSID\\{0}", CLSID));
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(String.Format("AppID\\{0}", AppID));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Detaches the renderer data from the adapter before the base class breaks the pin
        /// connection.
        /// </summary>
        public override int BreakConnect()
        {
            AudioAdapter.Instance.UnRegisterRenderer(rendererData);
            return base.BreakConnect();
        }

        #region IBaseFilter Members
        /// <summary>
        /// A zero graph pointer means the filter is being removed from its graph. In that case
        /// orphaned filters are disposed and this filter's renderer data is unregistered, disposed
        /// and nulled, and CheckMediaType recreates it on the next connection. All of this runs
        /// under FilterLock.
        /// </summary>
        public override int JoinFilterGraph(IntPtr pGraph, string pName)
        {
            lock (FilterLock)
            {
                AudioAdapter.Instance._LOGSRV.SendString("Joinfiltergraph: " + pGraph.ToString() + " " + pName);
                if (pGraph == IntPtr.Zero)
                {
                    AudioAdapter.Instance._LOGSRV.SendString("Disposing orphaned filters!");
                    AudioAdapter.Instance.DisposeOrphaned(this);

                    if (rendererData != null)
                    {
                        AudioAdapter.Instance.UnRegisterRenderer(rendererData);
                        rendererData.Dispose();
                        rendererData = null;
                    }
                }
                return base.JoinFilterGraph(pGraph, pName);
            }
        }
        #endregion

        #region CBaseRenderer Members
        /// <summary>
        /// Creates the filter's single audio input pin.
        /// </summary>
        protected override int OnInitializePins()
        {
            AddPin(new AudioInputPin("Audio Input pin (rendered)", this));
            return (int)COMHelper.NOERROR;
        }

        /// <summary>
        /// Matches the event's signature so its invocation can be started asynchronously through
        /// BeginInvoke.
        /// </summary>
        private delegate void AsyncUpdateData(Object sender, MultichannelAsioRendererEventArgs e);

        /// <summary>
        /// Records the error code and its text, then starts the event handlers through BeginInvoke
        /// so the caller does not wait for them.
        /// </summary>
        public void processUpdateData(RendererError error)
        {
            lastErrorCode = error;
            lastErrorMessage = lastErrorCode.ToText();

            if (this.updateData != null)
            {

                AsyncUpdateData updater = this.updateData.Invoke;
                updater.BeginInvoke(this, new MultichannelAsioRendererEventArgs(this), null, null);
            }
        }

        /// <summary>
        /// Sizes every channel buffer from BufferSizeMs; at 48000 Hz with 5000 ms that gives 48000
        /// / 1000 * 5000 = 240000 samples. It returns a new array only when no inputs existed or
        /// the channel count changed. It returns null when an existing array of the right size was
        /// refilled in place, or when an exception occurs.
        /// </summary>
        public BufferedSampleProvider[] RegisterBuffers(RendererInputPin inputPin, int inputChannels, int inputSampleRate)
        {
            // Rebuilt on every call so its rate follows the current input sample rate.
            noValidLicense = new NAudio.Wave.SampleProviders.WdlResamplingSampleProvider(new global::MultichannelAsioRenderer.SampleProvider.LoopingBufferedSampleProvider(), inputSampleRate, true);

            var inputs = Data.Inputs;
            bool isNewConfig = (inputs == null || inputs.Length != inputChannels);
            try
            {
                int bufferLength = (int)(inputSampleRate / 1000f * AudioAdapter.Instance.BufferSizeMs);
                if (isNewConfig)
                {
                    inputs = new BufferedSampleProvider[inputChannels];
                }
                // Every slot gets a new mono provider even when the array is reused, so anything
                // buffered before is dropped.
                for (int c = 0; c < inputChannels; c++)
                {
                    inputs[c] = new BufferedSampleProvider(bufferLength, inputSampleRate, 1, Data, c);
                }

                // The DSP provider is bound to the new inputs only when it and an output format
                // exist; otherwise the inputs stay unbound and only a log line records it.
                if (Data.DSPProvider != null && OutputWaveFormat != null)
                {
                    Data.DSPProvider.setInputs(inputs, OutputWaveFormat, "RegisterBuffers");
                    AudioAdapter.Instance._LOGSRV.SendString("DSPProvider set!");
                }
                else
                {
                    AudioAdapter.Instance._LOGSRV.SendString("DSPProvider is null or no OuptutwaveFormat!");
                }
            }
            catch (Exception)
            {
                return null;
            }
            if (!isNewConfig)
            {
                return null;
            }
            return inputs;
        }

        /// <summary>
        /// Returns true at once if inputs already exist. Otherwise it builds buffers from
        /// InputWaveFormat, which CheckMediaType must have set first, initializes the renderer data
        /// with them, reports the result and asks the adapter to rebuild its output renderer. The
        /// return value tells whether new buffers were created.
        /// </summary>
        public bool setBuffers()
        {
            if (Data.Inputs != null)
            {
                return true;
            }
            var buffers = RegisterBuffers(InputPin, InputWaveFormat.Channels, InputWaveFormat.SampleRate);
            if (buffers != null)
            {
                processUpdateData(Data.Initialize(buffers));
                AudioAdapter.Instance.UpdateOutputRenderer();
            }
            return buffers != null;
        }

        //-----------------------------------------------------------------------------
        // CheckMediaType:  Check if the pin can support this specific proposed type and format.
        // Return values:
        // S_OK - pass, optimal type
        // S_FALSE - pass, not optiomal type
        // Any error code - fail
        //-----------------------------------------------------------------------------
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public override int CheckMediaType(AMMediaType pmt)
        {
            // Runs for every proposed type, so even a proposal that is later rejected resets the
            // playback rate that TimeSample uses back to 1.0.
            playbackRate = 1.0;

            int ret;
          
            lock (FilterLock)
            {
                AudioAdapter.Instance._LOGSRV.SendString("CheckMediaType");

                // Two collect and wait-for-finalizers rounds: the second round reclaims objects
                // that only became unreachable once the first round's finalizers had run.
                lock (this)
                {
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }

                // A type needs a valid structure with a format block, an audio major type and a
                // PCM or IEEE float subtype; anything else fails with VFW_E_INVALIDMEDIATYPE
                // before any state changes.
                if (!pmt.IsValid() || pmt.formatPtr == IntPtr.Zero)
                {
                    return (int)COMHelper.VFW_E_INVALIDMEDIATYPE;
                }

                if (pmt.majorType != MediaType.Audio)
                {
                    return (int)COMHelper.VFW_E_INVALIDMEDIATYPE;
                }

                if ((pmt.subType != MediaSubType.PCM) && (pmt.subType != MediaSubType.IEEE_FLOAT))
                {
                    AudioAdapter.Instance._LOGSRV.SendString("Mediatype rejected: " + pmt.subType.ToString());
                    return (int)COMHelper.VFW_E_INVALIDMEDIATYPE;
                }
                else
                {
                    AudioAdapter.Instance._LOGSRV.SendString("Mediatype accepted: " + pmt.subType.ToString());
                }

                // Renderer data disposed by JoinFilterGraph is recreated here; the format is then
                // read from the format block into an NAudio WaveFormat.
                if (rendererData == null)
                {
                    rendererData = RendererData.Create(this);
                    InputWaveFormat = WaveFormat.MarshalFromPtr(pmt.formatPtr);
                }
                InputWaveFormat = WaveFormat.MarshalFromPtr(pmt.formatPtr);

                // Channel names are taken from the same format block.
                Data.setChannelNames(pmt.formatPtr);

                // Sample widths of 64 bits or more are rejected and reported through
                // processUpdateData; any narrower width passes this check.
                if (InputWaveFormat.BitsPerSample >= 64)
                {
                    processUpdateData(RendererError.SampleFormatNotSupported);
                    AudioAdapter.Instance._LOGSRV.SendString("Mediatype rejected: " + pmt.subType.ToString());
                    return (int)COMHelper.VFW_E_INVALIDMEDIATYPE;
                }

                // Without an input pin there is nothing to render into, so the type fails with a
                // runtime error reported as a driver error.
                if (InputPin == null)
                {
                    processUpdateData(RendererError.DriverError);
                    AudioAdapter.Instance._LOGSRV.SendString("Mediatype rejected: Drivererror");
                    return (int)COMHelper.VFW_E_RUNTIME_ERROR;
                }
                // The renderer data is registered with the adapter only after every check has
                // passed.
                AudioAdapter.Instance.RegisterRenderer(Data);
                ret = (int)COMHelper.NOERROR;
            }

            return ret;
        }

        /// <summary>
        /// Selects the adapter's driver once the base class has completed the connection; the base
        /// result is returned whatever SelectDriver does.
        /// </summary>
        public override int CompleteConnect(ref IPinImpl pReceivePin)
        {
            int ret = base.CompleteConnect(ref pReceivePin);
            AudioAdapter.Instance.SelectDriver();
            return ret;
        }
        #endregion

        /// <summary>
        /// Limits value to [min, max]. Max is tested first, so if min exceeds max the result is
        /// max.
        /// </summary>
        double Clamp(double value, double min, double max)
        {
            if (value > max) return max;
            if (value < min) return min;
            return value;
        }

        /// <summary>
        /// Converts one media sample to floats, splits it into channels and writes each channel
        /// into its input buffer at the sample's start time plus PREBUFFER. It returns without
        /// writing when the sample, the inputs, the stream time, the sample times, the data length
        /// or the data pointer is missing or invalid. Exceptions are caught.
        /// </summary>
        private unsafe void FillBuffer(ref IMediaSampleImpl pSample, bool prebuffering)
        {
            if (pSample == null)
            {
                return;
            }
            if ((Data == null) || (Data.Inputs == null) || (Data.Inputs.Length == 0))
            {
                return;
            }

            // rtStream is in queuing time, not renderer time. rtStream is from IPINImpl.StreamTime and the start time is
            // the time the filter is started or UNITL the filter is started - negative numbers indicating after startup millisecond time.
            long rtStream;
            // A failed stream-time query skips the whole sample.
            if (this.StreamTime(out rtStream) != COMHelper.S_OK)
            {
                AudioAdapter.Instance._LOGSRV.SendString("Skipping Fillbuffer because of streamtime error!");
                return;
            }

            long startTime;
            long endTime;
            if (COMHelper.FAILED(this.GetSampleTimes(ref pSample, out startTime, out endTime)))
            {
                AudioAdapter.Instance._LOGSRV.SendString("Skipping Fillbuffer because could not get sample times!");
                return;
            }

            IntPtr ptr;
            pSample.GetPointer(out ptr);

            // The length is in bytes, not samples.
            int length = pSample.GetActualDataLength();
            if (length <= 0)
            {
                return;
            }
            // A byte count that does not divide evenly by the channel count is only logged;
            // processing continues.
            if (length % (InputWaveFormat.Channels) != 0)
            {
                AudioAdapter.Instance._LOGSRV.SendString("PANIC!!!!!!!!!!!!!!!!!!!");
            }
            // Bytes per channel, not frames: 4096 bytes over 2 channels stores 2048.
            Data.DirectshowSampleSize = length / InputWaveFormat.Channels;

            try
            {
                float[] audioBuffer = null;
                byte* pbyte = (byte*)ptr.ToPointer();
                if (pbyte == null)
                {
                    return;
                }

                // Yields interleaved floats, so the per-channel count is the float count over the
                // channel count; 1024 floats in stereo give 512 per channel.
                audioBuffer = NAudio.Utils.SampleConverter.ConvertToIeee(InputWaveFormat, pbyte, length);

                int sampleCountPerChannel = audioBuffer.Length / InputWaveFormat.Channels;

                // If a previous format had more channels the larger outer array is kept; the loop
                // below sizes all of its arrays, but only the current format's channels are
                // filled.
                if (channelBuffer == null || (channelBuffer.Length < InputWaveFormat.Channels))
                {
                    channelBuffer = new float[InputWaveFormat.Channels][];
                }

                for (int i = 0; i < channelBuffer.Length; i++)
                {
                    // Ensure reuses the array when it is large enough and returns a new one
                    // otherwise.
                    channelBuffer[i] = NAudio.Utils.BufferHelpers.Ensure(channelBuffer[i], sampleCountPerChannel);
                }

                // Licensed path: a plain deinterleave. With 2 channels, floats L0 R0 L1 R1 go to
                // channel 0 from indexes 0 and 2 and to channel 1 from indexes 1 and 3.
                if (AudioAdapter.Instance._LICENSEMANAGER.LicenseValid)
                {
                    int channels = InputWaveFormat.Channels;
                    for (int n = 0; n < channels; n++)
                    {
                        for (int i = 0, index = n; i < sampleCountPerChannel; i++, index += channels)
                        {
                            channelBuffer[n][i] = audioBuffer[index];
                        }
                    }
                }
                else
                {
                    {
                        // Unlicensed path: one mono block is read from the looping provider and
                        // mixed into every channel as (input * 0.4 + overlay) / 2, so full-scale
                        // input with a silent overlay becomes 0.2.
                        float[] sampleBuffer = null;
                        sampleBuffer = NAudio.Utils.BufferHelpers.Ensure(sampleBuffer, sampleCountPerChannel);

                        noValidLicense.Read(sampleBuffer, 0, sampleCountPerChannel);

                        int channels = InputWaveFormat.Channels;
                        for (int n = 0; n < channels; n++)
                        {
                            for (int i = 0, index = n; i < sampleCountPerChannel; i++, index += channels)
                            {
                                channelBuffer[n][i] = ((audioBuffer[index]) * 0.4f + sampleBuffer[i]) / 2f;
                            }
                        }
                    }
                }

                for (int n = 0; n < InputWaveFormat.Channels; n++)
                {
                    // Only the current format's channels are written; the arrays may hold more.
                    // The write position is the sample start plus PREBUFFER, to match the earlier
                    // tStart passed to base.Run. Every channel gets the same position so the
                    // channels stay aligned.
                    Data.Inputs[n].SetWritePosition(startTime + AudioAdapter.Instance.PREBUFFER);
                    Data.Inputs[n].AddSamples(channelBuffer[n], 0, sampleCountPerChannel);
                }

                lastStartTime = startTime;
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// Reports the fullest input buffer, not an average; it holds the adapter's syncRoot lock
        /// while scanning and gives 0 when there are no inputs.
        /// </summary>
        public float GetBufferUtilization()
        {
            if (Data == null || Data.Inputs == null)
            {
                return 0;
            }
            lock (AudioAdapter.syncRoot)
            {
                float max = 0;
                foreach (var input in Data.Inputs)
                {
                    max = Math.Max(max, input.BufferUtilization);
                }
                return max;
            }
        }

        /// <summary>
        /// The longest buffered duration across inputs, in milliseconds, read under the same lock
        /// as GetBufferUtilization.
        /// </summary>
        public float GetBufferDuration()
        {
            if (Data == null || Data.Inputs == null)
            {
                return 0;
            }
            lock (AudioAdapter.syncRoot)
            {
                float max = 0;
                foreach (var input in Data.Inputs)
                {
                    max = Math.Max(max, (float)input.BufferedDuration.TotalMilliseconds);
                }
                return max;
            }
        }

        /// <summary>
        /// Only the flag changes here; Paused exposes it and RateMatch uses it to decide whether to
        /// hold the estimator in reset.
        /// </summary>
        public void PauseDSP(bool pause)
        {
            AudioAdapter.Instance._LOGSRV.SendString("Pause set to: " + pause.ToString());
            paused = pause;
        }

        /// <summary>
        /// Clears every input buffer and then the adapter's own buffer. EndFlush, Stop and
        /// EndOfStream call it so that stale audio is not played later.
        /// </summary>
        public void EraseBuffers()
        {
            if (Data == null)
            {
                return;
            }
            if (Data.Inputs == null)
            {
                return;
            }
            foreach (BufferedSampleProvider input in Data.Inputs)
            {
                input.Erase();
            }
            AudioAdapter.Instance.ClearBuffer();
        }

        /// <summary>
        /// Resets each input's start times and marks it to resynchronise on its next read. This is
        /// done while holding the output renderer's DSP provider lock when one exists, so that no
        /// read running under that lock sees a half-reset set of inputs.
        /// </summary>
        public void ResyncToStreamTime(string reason)
        {
            if (!String.IsNullOrEmpty(reason))
            {
                AudioAdapter.Instance._LOGSRV.SendString(reason);
            }
            lock (AudioAdapter.Instance.OutputRendererData.DSPProvider != null ? AudioAdapter.Instance.OutputRendererData.DSPProvider.Lock : new object())
            {
                if (Data == null || Data.Inputs == null)
                {
                    return;
                }
                foreach (BufferedSampleProvider input in Data.Inputs)
                {
                    input.ResetStartTimes();
                    input.SetResyncOnNextRead();
                }
            }
        }

        /// <summary>
        /// Same as the overload but logs nothing, because an empty reason is skipped.
        /// </summary>
        public void ResyncToStreamTime()
        {
            ResyncToStreamTime("");
        }

        /// <summary>
        /// Returns every input's rate estimator to its neutral state: estimate 1.0, moving average
        /// cleared and all remembered times and errors zeroed. The zero lastStreamTime makes the
        /// next RateMatch record state without applying a rate.
        /// </summary>
        public void ResetEstimator()
        {
            if (Data == null || Data.Inputs == null)
            {
                return;
            }
            foreach (BufferedSampleProvider input in Data.Inputs)
            {
                input.ResetEstimator();
                input.Estimate = 1.0;
                input.OldSampleRate = 0;
                input.lastR1 = 0;
                input.lastR2 = 0;
                input.lastR3 = 0;
                input.interpolatedTime = 0;
                input.movingAvg.Reset();
                input.lastClockTime = 0;
                input.lastStreamTime = 0;
                input.lastAbsoluteError = 0;
                input.lastReadTime = 0;
            }
        }

        #region IMediaFilterImpl Members

        /// <summary>
        /// The flag is raised before the base flush starts, so samples arriving during the flush
        /// are dropped.
        /// </summary>
        public override int BeginFlush()
        {
            isFlushing = true;
            return base.BeginFlush();
        }

        /// <summary>
        /// The flag is cleared and the buffers are erased before the base class ends the flush, so
        /// audio buffered before the flush is not played afterwards.
        /// </summary>
        public override int EndFlush()
        {
            isFlushing = false;
            EraseBuffers();
            return base.EndFlush();
        }

        /// <summary>
        /// Rejects the sample (returns false) if it cannot be timed or is already late. Otherwise
        /// it rewrites its timestamps for the playback rate and the audio delay. Times are 100 ns
        /// reference-time units, so the 10000 lateness limit is 1 ms.
        /// </summary>
        public bool TimeSample(ref IMediaSampleImpl pMediaSample)
        {
            if (pMediaSample == null)
            {
                AudioAdapter.Instance._LOGSRV.SendString("Reject");
                return false;
            }

            long dtStreamNow;

            if (StreamTime(out dtStreamNow) != COMHelper.S_OK)
            {
                return false;
            }

            long startTime, endTime;

            if (COMHelper.FAILED(GetSampleTimes(ref pMediaSample, out startTime, out endTime)))
            {
                AudioAdapter.Instance._LOGSRV.SendString("No sampletimes found");
                return false;
            }

            if ((dtStreamNow - startTime) > 10000)
            {
                return false;
            }

            // The real duration in ms: bytes / BlockAlign gives frames, dividing by rate-scaled
            // frames per 100 ns gives units, and / 10000 gives ms. For 19200 bytes with BlockAlign
            // 4 at 48000 Hz, that is 4800 frames = 100 ms at rate 1 and 50 ms at rate 2. If the
            // stamped span stays 100 ms at rate 2, both times are divided by 2.
            long length = (long)(pMediaSample.GetActualDataLength() / (double)InputWaveFormat.BlockAlign / (InputWaveFormat.SampleRate * playbackRate / 10000000)) / 10000;
            long completeWaveformDuration = ((endTime - startTime) / 10000);
            if (length != completeWaveformDuration)
            {
                startTime = (long)(startTime / playbackRate);
                endTime = (long)(endTime / playbackRate);
            }
            // Each unit of AudioDelay shifts the sample by 1000 reference-time units, which is 0.1
            // ms.
            long offset = AudioAdapter.Instance.AudioDelay * 1000;
            startTime = startTime + offset;
            endTime = endTime + offset;
            // The shifted times are written into the sample so that base scheduling and FillBuffer
            // both see them.
            pMediaSample.SetTime(startTime, endTime);

            // read back in case directshow changed the values
            if (COMHelper.FAILED(GetSampleTimes(ref pMediaSample, out startTime, out endTime)))
            {
                AudioAdapter.Instance._LOGSRV.SendString("No sampletimes found");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Schedule an input sample for rendering, there are two cases basically:
        /// 1) The sample is ready to be drawn now, in this case the input sample is passed straight to DoRenderSample, then it is released and we return TRUE.
        /// For audio sound cards if there any gap in the sample sequence then we send silence to the sound card before calling DoRenderSample.
        /// 2) The sample is early so we must WaitForRenderTime on the clock. We cannot just hold onto the sample and return FALSE (which means we want to be called again
        /// to retry the sample) because we don't know how long to wait before the sample is ready to be drawn. While we are waiting the application may change the sample
        /// (eg an ActiveMovie quality management message may cause the window to shrink or expand) but as we don't know how long we're going for we can't be told.
        /// Hence we must copy the sample we always call WaitForRenderTime holding onto the copied sample (so we can immediately release the original).
        /// </summary>
        /// <param name="pMediaSample"></param>
        /// <returns></returns>
        public override bool ScheduleSample(ref IMediaSampleImpl pMediaSample)
        {
            // Timing runs under the renderer lock; a rejected sample never reaches base
            // scheduling.
            lock (m_RendererLock)
            {
                if (!this.TimeSample(ref pMediaSample))
                {
                    return false;
                }
            }
            if (!base.ScheduleSample(ref pMediaSample))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// This is used to signal an EC_COMPLETE to the filtergraph manager. This is usually called to pass the input sample to the DoRenderSample method.
        /// </summary>
        /// <param name="pMediaSample"></param>
        public override void OnReceiveFirstSample(ref IMediaSampleImpl pMediaSample)
        {
            // Buffers the first sample at once instead of waiting for it to be scheduled, unless a
            // flush is in progress.
            if (isFlushing)
            {
                return;
            }
            FillBuffer(ref pMediaSample, true);
        }

        /// <summary>
        /// Steers every resampler's DataPlaybackRate so that input 0's read position tracks stream
        /// time. A PID correction is added to 1 and floored at 0.1: a correction of -0.002 gives
        /// 0.998, and one of -1.5 gives 0.1. The rate is averaged and applied only once the moving
        /// average holds a full period. While paused, the read time equals the stream time, so the
        /// error is zero. Any exception ends the call.
        /// </summary>
        public void RateMatch(long streamTime)
        {
            try
            {
                BufferedSampleProvider player = Data.Inputs[0];

                long rtStreamTime;
                this.StreamTime(out rtStreamTime);
                double readTime;

                if (Paused)
                {
                    ResetEstimator();
                    ResyncToStreamTime();
                    readTime = rtStreamTime;
                    player.lastStreamTime = rtStreamTime;
                    syncRateMatching = true;
                }
                else
                {
                    // After a pause the inputs are resynchronised once before the player's read
                    // time is used again.
                    if (syncRateMatching)
                    {
                        ResyncToStreamTime();
                        syncRateMatching = false;
                    }
                    readTime = player.ReadTime;
                }

                double e = readTime - rtStreamTime;
                double pv = readTime;
                double sp = rtStreamTime;
                double opv = 1.0;
                long clockTime = AudioAdapter.Instance.ClockTime;
                // A zero lastStreamTime, left by ResetEstimator, means there is no previous
                // interval to feed the PID controller, so only state is recorded.
                if (player.lastStreamTime != 0)
                {
                    player.pid.ProcessVariable = pv;
                    player.pid.SetPoint = sp;
                    double d = 1;
                    // The elapsed stream time since the previous call is the controller's time
                    // step.
                    double currentPlaybackRate = player.pid.ControlVariable(TimeSpan.FromTicks((long)(rtStreamTime - player.lastStreamTime)));
                    d += currentPlaybackRate;
                    if (d <= 0)
                    {
                        d = 0.1;
                    }
                    
                    if (!double.IsNaN(d))
                    {
                        player.movingAvg.AddObservation(d);
                    }

                    if (player.movingAvg.HasFullPeriod)
                    {
                        opv = player.movingAvg.Average;
                        
                        if (!double.IsNaN(opv))
                        {
                            foreach (var input in DSPProvider.Inputs)
                            {
                                if (input is NAudio.Wave.SampleProviders.WdlResamplingSampleProvider)
                                {
                                    (input as NAudio.Wave.SampleProviders.WdlResamplingSampleProvider).DataPlaybackRate = opv;
                                }
                            }
                        }
                    }

                    // Fixes '.' as the decimal separator so log lines parse the same whatever the
                    // culture; the error is divided by 10000 to log it in ms.
                    NumberFormatInfo provider = new NumberFormatInfo();
                    provider.NumberDecimalSeparator = ".";

                    if (BufferedSampleProvider.file != null)
                    {
                        string logString = rtStreamTime.ToString(provider) + ", " + ((e) / 10000).ToString(provider) + ", " + (d).ToString(provider) + ", " + (player.lastReadTime).ToString(provider)+", "+(pv).ToString(provider);
                        BufferedSampleProvider.file.WriteLine(logString);

                    }
                }
                
                // The stream time is read again here so that the next call's interval starts after
                // this call's work.
                player.lastClockTime = clockTime;
                this.StreamTime(out rtStreamTime);
                player.lastStreamTime = rtStreamTime;
                player.lastAbsoluteError = e;
                
                // Holds the average last applied, or 1.0 when none was applied this call.
                player.lastR3 = opv;
                player.lastReadTime = readTime;
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// This methods is called when a sample is ready for rendering, This needs to be overriden by a derived class to do whatever is
        /// appropriate for the type of renderer.
        /// 
        /// The return codes returned from here are in *addition* to the ones passed back at the Receive Samples level. So for example you can
        /// expect E_FAIL to be passed back at the source filter Filter.Stop method for example if a rendere returned it from Receive sample.
        /// Other notable values are VFW_E_SAMPLE_REJECTED_EOS which is returned by ReceiveSample or EndOfStream when a renderer has earlier
        /// signaled the EOS condition via source filter NotifyEvent(EC_COMPLETE, ...) (eg., VideoRenderer will send that after last sample)
        /// </summary>
        /// <param name="pMediaSample"></param>
        /// <returns></returns>
        public override int DoRenderSample(ref IMediaSampleImpl pMediaSample)
        {
            // Samples are dropped during a flush or after end of stream, but NOERROR is still
            // returned so the upstream filter continues.
            if (isFlushing || IsEndOfStream)
            {
                return (int)COMHelper.NOERROR;
            }

            long streamTime;
            this.StreamTime(out streamTime);

            long startTime;
            long endTime;
            if (COMHelper.FAILED(this.GetSampleTimes(ref pMediaSample, out startTime, out endTime)))
            {
                AudioAdapter.Instance._LOGSRV.SendString("Skipping DoRenderSample because could not get sample times!");
                return (int)COMHelper.NOERROR;
            }
            FillBuffer(ref pMediaSample, false);

            // Run sets firstSync to 5, so the first five rendered samples after each start each
            // trigger a resync; the field's initial 1 covers rendering before any Run.
            if( firstSync > 0) 
            {
                ResyncToStreamTime("Render first sample (startTime: " + startTime + " endTime: " + endTime + " streamTime: " + streamTime);
                firstSync--;
              
            }



            return (int)COMHelper.NOERROR;
        }
        int firstSync = 1;
        #endregion

        public override int StreamTime(out long rtStream)
        {
            return base.StreamTime(out rtStream);
        }

        /// <summary>
        /// Resets estimation, registers with the adapter and starts streaming before calling
        /// base.Run. tStart is lowered by PREBUFFER so stream time runs PREBUFFER ahead. With
        /// tStart 10,000,000 and PREBUFFER 2,000,000 the base starts at 8,000,000, and at clock
        /// 10,000,000 stream time is 2,000,000, matching FillBuffer's write position for a sample
        /// stamped 0.
        /// </summary>
        public override int Run(long tStart)
        {
            firstSync = 5;
            lock (FilterLock)
            {
                ResetEstimator();
                AudioAdapter.Instance.RegisterRenderer(rendererData);
                AudioAdapter.Instance.UpdateOutputRenderer();
                PauseDSP(false);

                AudioAdapter.Instance.StartStreaming(); // play sound
                originalTStart = tStart;
                tStart -= AudioAdapter.Instance.PREBUFFER;

                int ret = base.Run(tStart);

                // Only the first Run of any instance records the device start time.
                if (renderStartTime == -1)
                {
                    renderStartTime = AudioAdapter.Instance.ClockTime;
                }
                AudioAdapter.Instance._LOGSRV.SendString("tStart: "+tStart + " DeviceTime: "+ renderStartTime);
                AudioAdapter.Instance._LOGSRV.SendString("--------------------------------------------------------------------------------------");
                AudioAdapter.Instance._LOGSRV.SendString("OUTPUT CONFIGURATION:");
                AudioAdapter.Instance._LOGSRV.SendString(AudioAdapter.Instance.OutputRendererData.ToString());
                if (AudioAdapter.Instance.OutputRendererData.InputsRenderers != null)
                {
                    foreach (var a in AudioAdapter.Instance.OutputRendererData.InputsRenderers)
                    {
                        AudioAdapter.Instance._LOGSRV.SendString(a.Data.ToString());
                    }
                }
                AudioAdapter.Instance._LOGSRV.SendString("--------------------------------------------------------------------------------------");
                return ret;
            }
        }

        /// <summary>
        /// Only while the adapter is playing: blocks until any input signals paddingFinished or
        /// DeviceBufferSizeMs passes, whichever comes first. Exceptions are ignored.
        /// </summary>
        private void WaitForPadding()
        {
            try
            {
                if (AudioAdapter.Instance.PlayBackState == PlaybackState.Playing)
                {
                    if (Data == null || Data.Inputs == null)
                    {
                        return;
                    }
                    AudioAdapter.Instance._LOGSRV.SendString("** WaitForPadding");
                    EventWait[] wait = new EventWait[Data.Inputs.Count()];

                    for (int i = 0; i < Data.Inputs.Count(); i++)
                    {
                        wait[i] = Data.Inputs[i].paddingFinished;
                    }
                    EventWait.WaitAny(wait, AudioAdapter.Instance.DeviceBufferSizeMs);
                    wait = null;
                    AudioAdapter.Instance._LOGSRV.SendString("** WaitForPadding finished");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The DSP is paused and padding awaited before the base pause, all under FilterLock;
        /// NOERROR is returned whatever the base returns.
        /// </summary>
        public override int Pause()
        {
            lock (FilterLock)
            {
                PauseDSP(true); // activate for clean pause
                WaitForPadding();

                if (Data != null)
                {
                    AudioAdapter.Instance._LOGSRV.SendString("Pause " + Data.InstanceNumber);
                }
                base.Pause();

                return (int)COMHelper.NOERROR;
            }
        }

        /// <summary>
        /// Pauses the DSP, stops the base filter, erases buffers and refreshes the tray, returning
        /// the base Stop result.
        /// </summary>
        public override int Stop()
        {
            lock (FilterLock)
            {
                if (Data != null)
                {
                    AudioAdapter.Instance._LOGSRV.SendString("Stop " + Data.InstanceNumber);
                }

                int ret = (int)COMHelper.S_OK;
                PauseDSP(true); // activate for clean pause

                ret = base.Stop();
                EraseBuffers();
                UtilityFunctions.RefreshTray();


                return ret;
            }

        }

        /// <summary>
        /// Buffers are erased before the base class handles end of stream.
        /// </summary>
        public override int EndOfStream()
        {
            EraseBuffers();
            AudioAdapter.Instance._LOGSRV.SendString("EndofStream");
            return base.EndOfStream();
        }

        /// <summary>
        /// Written by SetRate, reset to 1.0 by CheckMediaType and read by TimeSample.
        /// </summary>
        private double playbackRate = 1.0;

        /// <summary>
        /// The rate is stored and pushed to every resampling input only when the base class accepts
        /// it with S_OK; any other result is returned unchanged.
        /// </summary>
        public override int SetRate(double dRate)
        {
            int result = base.SetRate(dRate);
            if (result != COMHelper.S_OK)
            {
                return result;
            }
            playbackRate = dRate;

            foreach (var input in DSPProvider.Inputs)
            {
                if (input is NAudio.Wave.SampleProviders.WdlResamplingSampleProvider)
                {
                    (input as NAudio.Wave.SampleProviders.WdlResamplingSampleProvider).PlaybackRate = dRate;
                }
            }
            return COMHelper.S_OK;
        }

        #region IBasicAudio Members

        private bool paused = true;

        /// <summary>
        /// IBasicAudio volume is hundredths of a dB, from -10000 to 0, mapped as ((v + 10000) /
        /// 10000)^10: 0 gives 1.0, -5000 gives about 0.00098 and -10000 gives 0. Positive values
        /// exceed 1 and are clamped to 1.
        /// </summary>
        public int put_Volume(int lVolume)
        {
            float vol = (float)Math.Pow((lVolume + 10000.0f) / 10000.0f, 10);
            vol = (vol > 1.0f) ? 1.0f : ((vol < 0.0f) ? 0.0f : vol);
            MasterVolume = vol;

            return COMHelper.S_OK;
        }

        public int get_Volume(out int plVolume)
        {
            plVolume = 0;
            float vol = MasterVolume;
            // The inverse of put_Volume: 10000 * vol^(1/10) - 10000. A gain of 1.0 gives 0 and a
            // gain of 0 gives -10000.
            int vol2 = (int)Math.Round(10000.0 * Math.Pow(vol, 0.1) - 10000.0);
            plVolume = vol2;
            return COMHelper.S_OK;
        }

        /// <summary>
        /// Balance 0 restores both sides to 1.0. A negative value keeps left at 1.0 and attenuates
        /// right by the volume curve, so -5000 gives about 0.00098; a positive value does the same
        /// to left using the negated value.
        /// </summary>
        public int put_Balance(int lBalance)
        {
            if (lBalance == 0)
            {
                LeftVolume = 1.0f;
                RightVolume = 1.0f;
                return COMHelper.S_OK;
            }
            float vol = 1.0f;
            if (lBalance < 0)
            {
                LeftVolume = 1.0f;
                vol = (float)Math.Pow((lBalance + 10000.0f) / 10000.0f, 10);
                vol = (vol > 1.0f) ? 1.0f : ((vol < 0.0f) ? 0.0f : vol);
                RightVolume = vol;
                return COMHelper.S_OK;
            }

            RightVolume = 1.0f;
            vol = (float)Math.Pow((-lBalance + 10000.0f) / 10000.0f, 10);
            vol = (vol > 1.0f) ? 1.0f : ((vol < 0.0f) ? 0.0f : vol);
            LeftVolume = vol;
            return COMHelper.S_OK;
        }

        /// <summary>
        /// Returns 0 when both sides are full. Otherwise, if right is full the attenuated left
        /// gives a positive value: left 0.5^10 gives 10000 - 10000 * 0.5 = 5000. Else right is used
        /// and the result is negated.
        /// </summary>
        public int get_Balance(out int plBalance)
        {
            plBalance = 0;
            if (LeftVolume == 1 && RightVolume == 1)
            {
                return COMHelper.S_OK;
            }

            float ratio = 1.0f;

            int vol2 = 0;
            if (RightVolume == 1.0f)
            {
                ratio = LeftVolume;
                // The inverse of put_Balance's curve: 10000 - 10000 * ratio^(1/10).
                vol2 = (int)Math.Round(10000.0 - 10000.0 * Math.Pow(ratio, 0.1));

                plBalance = vol2;
                return COMHelper.S_OK;
            }

            ratio = RightVolume;
            vol2 = (int)Math.Round(10000.0 - 10000.0 * Math.Pow(ratio, 0.1));
            plBalance = -vol2;
            return COMHelper.S_OK;
        }

        #endregion

        /// <summary>
        /// 1 is the IAMFilterMiscFlags renderer flag, which tells the graph this filter renders its
        /// stream.
        /// </summary>
        public int GetMiscFlags()
        {
            return 1;
        }

        /// <summary>
        /// Returns each device's DeviceNameType, or an empty array when no list exists.
        /// </summary>
        public string[] getDriverNames()
        {
            if (DriverList == null)
            {
                return new string[0];
            }
            return (from e in DriverList select e.DeviceNameType).ToArray();
        }

        /// <summary>
        /// A request for the current driver returns NoError without locking; otherwise the adapter
        /// switches drivers under FilterLock and its result is returned.
        /// </summary>
        public RendererError setDriver(string driverName)
        {
            if (driverName == AudioAdapter.Instance.DriverName)
            {
                return RendererError.NoError;
            }
            lock (FilterLock)
            {
                AudioAdapter.Instance._LOGSRV.SendString("====> Setdriver " + driverName);
                return AudioAdapter.Instance.setDriverName(driverName, true);
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the adapter's array.
        /// </summary>
        public int[] getSampleRates()
        {
            return (int[])AudioAdapter.Instance.SampleRatesSupported.Clone();
        }

        public RendererError setDesiredOutputSampleRate(int sampleRate)
        {
            return AudioAdapter.Instance.SetDesiredOutputSampleRate(sampleRate, true);
        }

        public string getLastErrorMessage()
        {
            return LastErrorMessage;
        }

        public RendererError getLastErrorCode()
        {
            return LastErrorCode;
        }

        /// <summary>
        /// 0 while no input format has been negotiated.
        /// </summary>
        public int getInputChannelCount()
        {
            if (InputWaveFormat == null)
            {
                return 0;
            }
            return InputWaveFormat.Channels;
        }

        public int getOutputChannelCount()
        {
            return OutputChannelCount;
        }

        public WaveFormatExtensible getInputWaveFormat()
        {
            if (InputWaveFormat == null)
            {
                return null;
            }
            return InputWaveFormat.NAudioWaveFormatToDirectShowWaveFormat();
        }

        public WaveFormatExtensible getOutputWaveFormat()
        {
            if (OutputWaveFormat == null)
            {
                return null;
            }

            return OutputWaveFormat.NAudioWaveFormatToDirectShowWaveFormat();
        }

        /// <summary>
        /// Stores the matrix in the renderer data, then persists dependent settings for the current
        /// input and output channel counts when both formats are known. Only the message is
        /// cleared; the stored error code is left as it was.
        /// </summary>
        public RendererError setChannelMapping(bool[,] matrix)
        {
            Data.ChannelMapping = matrix;
            if (Data != null && InputWaveFormat != null && OutputWaveFormat != null)
            {
                Data.SaveDependantToRegistry(InputWaveFormat.Channels, OutputWaveFormat.Channels);
            }
            lastErrorMessage = "";
            return RendererError.NoError;
        }

        /// <summary>
        /// A missing mapping is reported as NoChannelMapping and also recorded as the last error.
        /// </summary>
        public RendererError getChannelMapping(out bool[,] matrix)
        {
            matrix = Data.ChannelMapping;
            if (matrix == null)
            {
                lastErrorCode = RendererError.NoChannelMapping;
                lastErrorMessage = lastErrorCode.ToText();
                return lastErrorCode;
            }
            
            lastErrorMessage = "";
            return RendererError.NoError;
        }

        /// <summary>
        /// Fails with NoSampleProvider when there is no DSP provider. Otherwise it forwards the
        /// request, persists settings whatever the result, and returns the DSP provider's result.
        /// </summary>
        public RendererError ConnectInputToOutput(int inputChannel, int outputChannel)
        {
            if (DSPProvider == null)
            {
                lastErrorCode = RendererError.NoSampleProvider;
                lastErrorMessage = lastErrorCode.ToText();

                return lastErrorCode;
            }

            RendererError ret = DSPProvider.ConnectInputToOutput(inputChannel, outputChannel);

            if (Data != null && InputWaveFormat != null && OutputWaveFormat != null)
            {
                Data.SaveDependantToRegistry(InputWaveFormat.Channels, OutputWaveFormat.Channels);
            }
            return ret;
        }

        /// <summary>
        /// Same flow as ConnectInputToOutput, but removing the route.
        /// </summary>
        public RendererError DisconnectInputFromOutput(int inputChannel, int outputChannel)
        {
            if (DSPProvider == null)
            {
                lastErrorCode = RendererError.NoSampleProvider;
                lastErrorMessage = lastErrorCode.ToText();

                return lastErrorCode;
            }

            RendererError ret = DSPProvider.DisconnectInputFromOutput(inputChannel, outputChannel);

            if (Data != null && InputWaveFormat != null && OutputWaveFormat != null)
            {
                Data.SaveDependantToRegistry(InputWaveFormat.Channels, OutputWaveFormat.Channels);
            }
            return ret;
        }

        /// <summary>
        /// Returns a copy of the volumes. When their count differs from OutputChannelCount the copy
        /// is still returned, but the result is InvalidOutputChannelCount.
        /// </summary>
        public RendererError getOutputVolumes(out float[] volumes)
        {
            volumes = null;
            if (Volumes == null || Volumes.Volumes == null)
            {
                lastErrorCode = RendererError.NoVolumeProcessor;
                lastErrorMessage = lastErrorCode.ToText();
                return lastErrorCode;
            }
            volumes = (float[])Volumes.Volumes.Clone();
            if (volumes.Count() != OutputChannelCount)
            {
                lastErrorCode = RendererError.InvalidOutputChannelCount;
                lastErrorMessage = lastErrorCode.ToText();
                return lastErrorCode;
            }
            lastErrorMessage = "";
            return RendererError.NoError;
        }

        /// <summary>
        /// Each entry is applied by index before the lengths are compared. On a mismatch,
        /// InvalidOutputChannelCount is returned without persisting, and the volumes already
        /// applied remain.
        /// </summary>
        public RendererError setOutputVolumes(float[] volumes)
        {
            if (Volumes == null || Volumes.Volumes == null)
            {
                lastErrorCode = RendererError.NoVolumeProcessor;
                lastErrorMessage = lastErrorCode.ToText();
                return lastErrorCode;
            }
            for (int i = 0; i < volumes.Length; i++)
            {
                Volumes.setVolume(i, volumes[i]);
            }
            if (Volumes.Volumes.Count() != volumes.Length)
            {
                lastErrorCode = RendererError.InvalidOutputChannelCount;
                lastErrorMessage = lastErrorCode.ToText();
                return lastErrorCode;
            }
            if (Data != null && InputWaveFormat != null && OutputWaveFormat != null)
            {
                Data.SaveDependantToRegistry(InputWaveFormat.Channels, OutputWaveFormat.Channels);
            }
            lastErrorMessage = "";
            return RendererError.NoError;
        }

        /// <summary>
        /// Reads one channel's gain from the volume processor; the output is 0 when there is no
        /// processor.
        /// </summary>
        public RendererError getOutputVolume(int channel, out float volume)
        {
            volume = 0f;
            if (Volumes == null || Volumes.Volumes == null)
            {
                lastErrorCode = RendererError.NoVolumeProcessor;
                lastErrorMessage = lastErrorCode.ToText();
                return lastErrorCode;
            }
            volume = Volumes.getVolume(channel);
            lastErrorMessage = "";
            return RendererError.NoError;
        }

        public RendererError setOutputVolume(int channel, float volume)
        {
            if (Volumes == null || Volumes.Volumes == null)
            {
                lastErrorCode = RendererError.NoVolumeProcessor;
                lastErrorMessage = lastErrorCode.ToText();
                return lastErrorCode;
            }
            Volumes.setVolume(channel, volume);
            if (Data != null && InputWaveFormat != null && OutputWaveFormat != null)
            {
                Data.SaveDependantToRegistry(InputWaveFormat.Channels, OutputWaveFormat.Channels);
            }
            lastErrorMessage = "";
            return RendererError.NoError;
        }

        public RendererError getMasterVolume(out float volume)
        {
            volume = MasterVolume;
            return RendererError.NoError;
        }

        /// <summary>
        /// Sets the gain through MasterVolume, then persists settings when both formats are known.
        /// </summary>
        public RendererError setMasterVolume(float volume)
        {
            MasterVolume = volume;
            if (Data != null && InputWaveFormat != null && OutputWaveFormat != null)
            {
                Data.SaveDependantToRegistry(InputWaveFormat.Channels, OutputWaveFormat.Channels);
            }
            lastErrorMessage = "";
            return RendererError.NoError;
        }

        /// <summary>
        /// Forwards to the adapter, so it affects every renderer instance.
        /// </summary>
        public void setRegistryPersistence(bool onoff)
        {
            AudioAdapter.Instance.RegistryPersistence = onoff;
        }

        /// <summary>
        /// UTF-8 bytes are hashed with SHA-512 and written as uppercase hex, two characters per
        /// byte, giving 128 characters.
        /// </summary>
        private string SHA512(string input)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(input);
            using (var hash = System.Security.Cryptography.SHA512.Create())
            {
                var hashedInputBytes = hash.ComputeHash(bytes);

                // Convert to text
                // StringBuilder Capacity is 128, because 512 bits / 8 bits in byte * 2 symbols for byte 
                var hashedInputStringBuilder = new System.Text.StringBuilder(128);
                foreach (var b in hashedInputBytes)
                    hashedInputStringBuilder.Append(b.ToString("X2"));
                return hashedInputStringBuilder.ToString();
            }
        }

        /// <summary>
        /// Reports RendererNotInitialized while the renderer data is absent, for example after the
        /// filter has left its graph.
        /// </summary>
        public RendererError GetBufferLength(out int bufferLength)
        {
            bufferLength = 0;
            if (rendererData == null)
            {
                lastErrorCode = RendererError.RendererNotInitialized;
                lastErrorMessage = lastErrorCode.ToText();
                return lastErrorCode;
            }
            bufferLength = rendererData.BufferLength;
            return RendererError.NoError;
        }

        public int GetBufferSizeMs()
        {
            return AudioAdapter.Instance.BufferSizeMs;
        }

        public void SetBufferSizeMs(int bufferSizeMs)
        {
            AudioAdapter.Instance.BufferSizeMs = 5000;
        }

        /// <summary>
        /// The error is recorded only on failure; a success leaves the previous error in place.
        /// </summary>
        public RendererError OpenDeviceControlPanel()
        {
            RendererError ret = AudioAdapter.Instance.OpenDeviceControlPanel();
            if (ret != RendererError.NoError)
            {
                this.lastErrorCode = ret;
                this.lastErrorMessage = ret.ToText();
            }
            return ret;

        }

        /// <summary>
        /// Averages only inputs with positive utilization: 0.5, 0 and 0.3 give (0.5 + 0.3) / 2 =
        /// 0.4, and all zeros give 0.
        /// </summary>
        public float GetBufferAvgUtilization()
        {
            if (Data.Inputs == null || Data.Inputs.Length == 0)
            {
                return 0;
            }
            float utilization = 0;
            int count = 0;
            foreach (var buffer in Data.Inputs)
            {
                if (buffer.BufferUtilization <= 0)
                {
                    continue;
                }
                utilization += buffer.BufferUtilization;
                count++;
            }
            if (count > 0)
            {
                utilization /= count;
            }

            return utilization;
        }

        public float GetOverallBufferUtilization()
        {
            return AudioAdapter.Instance.OverallBufferUtilization;
        }

        public float GetLatency()
        {
            return AudioAdapter.Instance.Latency;
        }

        public int GetAudioDeviceBufferSize()
        {
            return AudioAdapter.Instance.DeviceBufferSize;
        }

        /// <summary>
        /// The value TimeSample multiplies by 1000 to shift sample times.
        /// </summary>
        public int GetAudioDelay()
        {
            return AudioAdapter.Instance.AudioDelay;
        }

        public void SetAudioDelay(int delay)
        {
            AudioAdapter.Instance.AudioDelay = delay;
        }

        /// <summary>
        /// This method and the three after it forward to refClock; while it is null they return
        /// NOERROR with zeroed outputs.
        /// </summary>
        public int GetTime(out long pTime)
        {
            pTime = 0;
            if (refClock == null)
            {
                return (int)COMHelper.NOERROR;
            }
            return refClock.GetTime(out pTime);
        }

        public int AdviseTime([In] long baseTime, [In] long streamTime, [In] IntPtr hEvent, out int pdwAdviseCookie)
        {
            pdwAdviseCookie = 0;
            if (refClock == null)
            {
                return (int)COMHelper.NOERROR;
            }
            return refClock.AdviseTime(baseTime, streamTime, hEvent, out pdwAdviseCookie);
        }

        public int AdvisePeriodic([In] long startTime, [In] long periodTime, [In] IntPtr hSemaphore, out int pdwAdviseCookie)
        {
            pdwAdviseCookie = 0;
            if (refClock == null)
            {
                return (int)COMHelper.NOERROR;
            }
            return refClock.AdvisePeriodic(startTime, periodTime, hSemaphore, out pdwAdviseCookie);
        }

        public int Unadvise([In] int dwAdviseCookie)
        {
            if (refClock == null)
            {
                return (int)COMHelper.NOERROR;
            }
            return refClock.Unadvise(dwAdviseCookie);
        }
    }
}
