/*
 * A DirectShow renderer filter that takes PCM or float audio from its input pin and plays it
 * through an ASIO driver using NAudio, after channel mapping, volume and optional virtual speaker
 * room processing. CheckMediaType records the incoming format and flags a rebuild. The next
 * OnReceive then builds the driver and processing chain on a separate STA thread. After that, each
 * sample is split into per-channel buffers that the DSP provider drains for ASIO playback. Pause,
 * Stop and EndOfStream release the driver. Settings are kept under a current-user registry key:
 * the driver name per process bitness, and mapping, volume and speaker room data per driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShow;
using DirectShow.BaseClasses;
using System.Threading;
using MultiChannelAsioRenderer.GUI;
using NAudio.Wave;
using Sonic;

namespace MultiChannelAsioRenderer
{
    /// <summary>
    /// Exposed to COM under a fixed CLSID and registered with preferred merit; the listed forms are
    /// offered as the filter's property pages.
    /// </summary>
    [ComVisible(true), Guid("8DE31E85-10FC-4088-8861-E0EC8E70744A"),
    AMovieSetup("MultiChannel Asio Renderer Filter", Merit.Preferred,"E0F158E1-CB04-11d0-BD4E-00A0C911CE86")]
    [PropPageSetup(typeof(DriverForm), typeof(FFTPropertyPage), typeof(VolumeForm), typeof(ChannelMappingForm), typeof(VirtualSpeakerForm), typeof(AboutForm))]
    public class MultiChannelAsioRenderer : BaseRendererFilter, IBasicAudio
    {
        #region Declaration

        public static object BufferSyncObject = new object();
        /// <summary>
        /// Static, so it serializes driver setup and teardown across every filter instance in the
        /// process, not just this one. FilterLock separately guards the sample buffers.
        /// </summary>
        public static object PlaySyncObject = new object();

        private const uint WAVE_FORMAT_PCM = 1;
        /// <summary>
        /// Holds the raw bytes of the most recent media sample; it is reallocated to the sample's
        /// length on every OnReceive.
        /// </summary>
        private byte[] _data;
        private byte[] _channelMappingData;
        private byte[] _volumesData;
        private byte[] _virtualSpeakerRoomData;
        /// <summary>
        /// Speaker positions of the current input channels, filled by setChannelNames during
        /// CheckMediaType.
        /// </summary>
        private List<SPEAKER> channelNames;

        public AsioOut asioOut;
        private string[] asioDriverNames;

        /// <summary>
        /// Per filter instance. When true, the next OnReceive rebuilds the whole ASIO pipeline.
        /// </summary>
        private bool needInit = true;

        private WaveFormat inputWaveFormat;
        private WaveFormat outputWaveFormat;
        /// <summary>
        /// One mono buffer per input channel, filled by OnReceive and read by the DSP provider. Its
        /// length and count are fixed when InitializeAsioSTA runs.
        /// </summary>
        private BufferedSampleProvider[] inputs;
        private DSPSampleProvider dspSampleProvider;
        private VolumeProcessor volumeProcessor;
        private VolumeProcessor volumeProcessorSpeakerRoom;
        private VirtualSpeakerRoom virtualSpeakerRoom;

        private string asioDriverName;
        private ReferenceClock clock;
        #endregion

        public List<SPEAKER> ChannelNames
        {
            get { return channelNames; }
        }

        /// <summary>
        /// Raised asynchronously by updateData whenever the driver state or LastErrorMessage
        /// changes, so property pages can refresh.
        /// </summary>
        public event EventHandler<MultiChannelASioRendererEventArgs> updateAsioData;

        private delegate void AsyncUpdateAsioData(object sender, MultiChannelASioRendererEventArgs e);

        private MasterVolumeProcessor masterVolume = new MasterVolumeProcessor();

        #region Constructor

        public MultiChannelAsioRenderer()
            : base("MultiChannel Asio Renderer Filter")
        {
            clock = new ReferenceClock();
            LoadFromRegistry();
        }

        #endregion

        /// <summary>
        /// Asks the filter graph to reconnect the input pin, which renegotiates the media type
        /// through CheckMediaType; it does nothing while the pin is unconnected.
        /// </summary>
        void InitializeTimerFunc(object state)
        {
            if (this.InputPin.IsConnected)
                this.FilterGraph.Reconnect(this.InputPin);
        }


        public override void OnReceiveFirstSample(ref IMediaSampleImpl pMediaSample)
        {
            base.OnReceiveFirstSample(ref pMediaSample);
        }
        /// <summary>
        /// Returns the property pages under FilterLock, so the page list is not built while a
        /// sample or format change holds the lock.
        /// </summary>
        public override int GetPages(out DsCAUUID pPages)
        {
            int hr;
            lock (this.FilterLock)
            {
                hr = base.GetPages(out pPages);
            }
            return hr;

        }

        public DSPSampleProvider DSPProvider { get { return dspSampleProvider; } }

        #region Properties


        /// <summary>
        /// Reports 0 while no driver is loaded, for example after Stop or a failed initialization.
        /// </summary>
        public int OutputChannelCount
        {
            get
            {
                if (asioOut != null) {
                    return asioOut.DriverOutputChannelCount;
                }
                else {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Queried from the installed ASIO drivers once, then cached for the filter's lifetime;
        /// drivers installed later are not seen.
        /// </summary>
        public string[] ASIODriverNames
        {
            get
            {
                if (asioDriverNames == null)
                {
                    asioDriverNames = AsioOut.GetDriverNames();
                }
                return asioDriverNames;
            }
        }

        public string ASIODriverName
        {
            get { return asioDriverName; }
            // Setting the name rebuilds the pipeline at once on the STA thread and blocks until
            // that finishes.
            set
            {
                asioDriverName = value;
                InitializeAsio();
            }
        }

        public string LastErrorMessage { get; set; }

        /// <summary>
        /// Invokes the handlers through BeginInvoke on a wrapping delegate, so they run on a pool
        /// thread and the audio thread does not wait for GUI work.
        /// </summary>
        public void updateData()
        {
            if (updateAsioData != null)
            {
                new AsyncUpdateAsioData(updateAsioData).BeginInvoke(this, new MultiChannelASioRendererEventArgs(this), null, null);
            }
        }

        public MasterVolumeProcessor MasterVolume
        {
            get { return masterVolume; }
        }
        public VolumeProcessor Volumes
        {
            get { return volumeProcessor; }
        }
        public VirtualSpeakerRoom SpeakerRoom
        {
            get { return virtualSpeakerRoom; }
        }

        public WaveFormat InputWaveFormat
        {
            get { return inputWaveFormat; }
        }
        public WaveFormat OutputWaveFormat
        {
            get { return outputWaveFormat; }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Builds a new speaker room only when a DSP provider and a driver with at least one input
        /// channel exist; otherwise virtualSpeakerRoom keeps whatever value it had. The room is
        /// sized to the provider's mapped channel count and receives its FFT results through the
        /// fftCalculated event.
        /// </summary>
        public void createNewSpeakerRoom ()
        {
            if (dspSampleProvider != null && asioOut != null && asioOut.DriverInputChannelCount > 0)
            {
                virtualSpeakerRoom = new VirtualSpeakerRoom(dspSampleProvider, dspSampleProvider.getMappedChannelCount());
                virtualSpeakerRoom.setVolumeProcessor(volumeProcessorSpeakerRoom);
                dspSampleProvider.fftCalculated += virtualSpeakerRoom.updateFFTData;
            }
        }

        /// <summary>
        /// Stops and disposes any current driver before opening the one named in asioDriverName. On
        /// failure the driver and output format are cleared and the exception text is published
        /// through LastErrorMessage.
        /// </summary>
        public void CreateAsioOutInstance()
        {
            lock (PlaySyncObject)
            {
                if (asioOut != null)
                {
                    asioOut.Stop();
                    asioOut.Dispose();
                    asioOut = null;
                }
                try
                {
                    asioOut = new AsioOut(asioDriverName);

                }
                catch (Exception exception)
                {
                    asioOut = null;
                    outputWaveFormat = null;
                    LastErrorMessage = exception.Message;
                    updateData();
                }
            }
        }

        /// <summary>
        /// Builds the full playback chain; InitializeAsio runs it on its own thread. The order
        /// matters: the input buffers and processors must exist before saved registry state is
        /// applied to them, and playback is initialized last.
        /// </summary>
        public void InitializeAsioSTA()
        {
            lock (PlaySyncObject)
            {
                // Raises the priority of this setup thread only; the setup thread is created anew
                // for each call.
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Utilities.UtilityFunctions.RefreshTray();
                // The driver is reopened only when none is loaded or the requested name differs,
                // so repeated initializations with the same driver reuse it.
                if (asioOut == null || asioOut.DriverName == null || !asioOut.DriverName.Equals(asioDriverName))
                {
                    CreateAsioOutInstance();
                }
                if (asioOut == null)
                {

                    return;
                }
                asioOut.Stop();
                if (inputWaveFormat == null)
                {
                    // Without a negotiated input format, a stereo format at the driver's current
                    // sample rate is assumed.
                    inputWaveFormat = new WaveFormat((int)asioOut.GetCapabilities().SampleRate, 2);
                }
                if (asioOut.Driver != null)
                {
                    if (!asioOut.Driver.IsSampleRateSupported((double)inputWaveFormat.SampleRate))
                    {
                        // A null asioOut keeps needInit true in OnReceive, so samples pass through
                        // base processing without output. The driver is released first.
                        asioOut.Dispose();
                        asioOut = null;
                        LastErrorMessage = "Input Samplerate not supported by ASIO Driver.";
                        updateData();
                        return;
                    }
                }
                // The output is always 32-bit with one channel per driver output, whatever the
                // input bit depth.
                outputWaveFormat = new WaveFormatExtensible(inputWaveFormat.SampleRate, 32, asioOut.DriverOutputChannelCount);
                // Each per-channel buffer holds 80 ms of audio: at 48000 Hz that is 0.08 × 48000 =
                // 3840 samples.
                int bufferlength = (int)(new TimeSpan(0, 0, 0, 0, 80).TotalSeconds * inputWaveFormat.SampleRate);
                inputs = new BufferedSampleProvider[inputWaveFormat.Channels];
                for (int i = 0; i < inputs.Length; i++)
                {
                    inputs[i] = new BufferedSampleProvider(bufferlength, inputWaveFormat.SampleRate, 1);
                }
                // The DSP provider reads all input buffers and produces one stream with as many
                // channels as the driver has outputs.
                dspSampleProvider = new DSPSampleProvider(this, inputs, asioOut.DriverOutputChannelCount);

                dspSampleProvider.setMasterVolumeProcessor(masterVolume);

                volumeProcessor = new VolumeProcessor(outputWaveFormat.Channels);
                volumeProcessor.Enabled = true;
                volumeProcessorSpeakerRoom = new VolumeProcessor(outputWaveFormat.Channels);
                // The main volume processor is added before the speaker room processor, so it is
                // applied first if the provider runs processors in the order added.
                dspSampleProvider.addSampleProcessor(volumeProcessor);
                dspSampleProvider.addSampleProcessor(volumeProcessorSpeakerRoom);
                // Loads the saved state for this driver and channel layout, which the steps below
                // apply. Without saved mapping the default mapping is used.
                LoadDependentFromRegistry(inputWaveFormat.Channels, outputWaveFormat.Channels);
                if (_volumesData != null)
                {
                    volumeProcessor.DeSerialize(_volumesData);
                }
                if (_channelMappingData != null)
                {
                    dspSampleProvider.DeSerializeChannelMapping(_channelMappingData);
                }
                else
                {
                    dspSampleProvider.setDefaultChannelMapping();
                }
                createNewSpeakerRoom();
                if (_virtualSpeakerRoomData != null && virtualSpeakerRoom != null)
                {
                    virtualSpeakerRoom.DeSerialize(_virtualSpeakerRoomData);
                }
                // Hands the DSP chain to the driver as its wave source; playback itself starts
                // later, in OnReceive.
                asioOut.InitRecordAndPlayback(dspSampleProvider.ToWaveProvider(), 0, -1);
                updateData();
                // Saving also reloads the driver name and master volume from the registry, see
                // SaveToRegistry.
                SaveToRegistry();
                LastErrorMessage = "Driver successfully initialized.";
            }

        }

        /// <summary>
        /// Runs InitializeAsioSTA on a new single-threaded-apartment thread and joins it, so the
        /// caller waits until the driver setup has completed or failed.
        /// </summary>
        public void InitializeAsio()
        {
            var newThread = new Thread(InitializeAsioSTA);
            newThread.SetApartmentState(ApartmentState.STA);
            newThread.Start();
            newThread.Join();
        }

        #region registry
        /// <summary>
        /// Opens, or creates, the filter's key under HKEY_CURRENT_USER and stores the value as a
        /// string.
        /// </summary>
        private void SaveRegKey(string keyName, object value)
        {
            var rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("MultiChannelAsioRenderer");
            rk.SetValue(keyName, value.ToString());
            rk.Close();
        }
        /// <summary>
        /// Stores the value with its own type, so byte arrays are written as binary data rather
        /// than text.
        /// </summary>
        private void SaveBinRegKey(string keyName, object value)
        {
            var rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("MultiChannelAsioRenderer");
            rk.SetValue(keyName, value);
            rk.Close();
        }
        /// <summary>
        /// Returns defaultValue when the name is absent. The key is created if missing, so reading
        /// never fails on a first run.
        /// </summary>
        private object LoadRegKey(string keyName, object defaultValue)
        {
            var rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("MultiChannelAsioRenderer");
            object o = rk.GetValue(keyName);
            rk.Close();
            if (o == null) return defaultValue;
            else return o;
        }
        /// <summary>
        /// With no drivers installed the name is set through the property, which also runs
        /// InitializeAsio. Otherwise the field is set directly, and the first installed driver is
        /// the fallback. 64-bit processes (IntPtr.Size 8) use a separate name entry, since the two
        /// bitnesses see different driver sets.
        /// </summary>
        public void LoadFromRegistry()
        {
            if (ASIODriverNames == null || ASIODriverNames.Length == 0)
            {
                ASIODriverName = null;
            }
            else
            {
                if (IntPtr.Size == 8)
                {
                    asioDriverName = (string)LoadRegKey("DriverName_x64", ASIODriverNames.First());
                }
                else
                {
                    asioDriverName = (string)LoadRegKey("DriverName", ASIODriverNames.First());
                }
            }
            // The master volume comes back as the string written by SaveRegKey and is parsed to a
            // float; the default is 1.0, full volume.
            masterVolume.setMasterVolume(float.Parse(LoadRegKey("MasterVolume", 1.0f).ToString()));
        }
        /// <summary>
        /// The channel mapping is keyed by driver and both channel counts, for example
        /// ChannelMapping_&lt;driver&gt;_2_8 for stereo into eight outputs. Volumes and speaker
        /// room data are keyed by driver only.
        /// </summary>
        public void LoadDependentFromRegistry(int nInputChannels, int nOutputChannels)
        {
            _channelMappingData = (byte[])LoadRegKey("ChannelMapping_" + asioDriverName + "_" + nInputChannels + "_" + nOutputChannels, null);
            _volumesData = (byte[])LoadRegKey("Volumes_" + asioDriverName, null);
            _virtualSpeakerRoomData = (byte[])LoadRegKey("SpeakerRoom_" + asioDriverName, null);
        }
        /// <summary>
        /// After writing, the values are read back through LoadFromRegistry, which only sets the
        /// field, so no rebuild is triggered here.
        /// </summary>
        public void SaveToRegistry()
        {
            if (IntPtr.Size == 8)
            {
                SaveRegKey("DriverName_x64", asioDriverName);
            }
            else
            {
                SaveRegKey("DriverName", asioDriverName);
            }
            SaveRegKey("MasterVolume", masterVolume.getMasterVolume());

            LoadFromRegistry();
        }
        /// <summary>
        /// Each part is written only if it exists; the cached byte arrays are then reloaded, so a
        /// later InitializeAsioSTA applies what was just saved.
        /// </summary>
        public void SaveDependantToRegistry(int nInputChannels, int nOutputChannels)
        {
            SaveRegKey("MasterVolume", masterVolume.getMasterVolume());
            if (dspSampleProvider != null)
            {
                SaveBinRegKey("ChannelMapping_" + asioDriverName + "_" + nInputChannels + "_" + nOutputChannels, dspSampleProvider.SerializeChannelMapping());
            }
            if (volumeProcessor != null)
            {
                SaveBinRegKey("Volumes_" + asioDriverName, volumeProcessor.Serialize());
            }
            if (virtualSpeakerRoom != null)
            {
                SaveBinRegKey("SpeakerRoom_" + asioDriverName, virtualSpeakerRoom.Serialize());
            }
            LoadDependentFromRegistry(nInputChannels, nOutputChannels);
        }
        #endregion

        /// <summary>
        /// For WAVE_FORMAT_EXTENSIBLE input, every SPEAKER value whose bits are all set in
        /// dwChannelMask is listed. For other formats the first nChannels values, in the order
        /// Enum.GetValues returns them, are taken as the layout.
        /// </summary>
        private void setChannelNames(WaveFormatEx _wfx, IntPtr formatPtr)
        {
            channelNames = new List<SPEAKER>();
            if (_wfx.wFormatTag == (ushort)WaveFormatEncoding.Extensible)
            {
                var format = (WaveFormatExtensible)WaveFormat.MarshalFromPtr(formatPtr);
                foreach (var channel in Enum.GetValues(typeof(SPEAKER)))
                {
                    if ((format.dwChannelMask & (uint)channel) == (uint)channel)
                    {
                        channelNames.Add((SPEAKER)channel);
                    }
                }
            }
            else
            {
                Array channels = Enum.GetValues(typeof(SPEAKER));
                for (int i = 0; i < _wfx.nChannels; i++)
                {
                    channelNames.Add((SPEAKER)channels.GetValue(i));
                }
            }
        }
        /// <summary>
        /// Null on either side counts as unequal; only channels, rate, bit depth, format tag and
        /// block alignment are compared.
        /// </summary>
        private bool waveFormatsEqual(WaveFormatEx w1, WaveFormatEx w2)
        {
            if (w1 == null || w2 == null) return false;
            return (w1.nChannels == w2.nChannels && w1.nSamplesPerSec == w2.nSamplesPerSec && w1.wBitsPerSample == w2.wBitsPerSample && w1.wFormatTag == w2.wFormatTag && w1.nBlockAlign == w2.nBlockAlign);

        }

        /// <summary>
        /// Taken under FilterLock so OnReceive cannot add samples while the buffers are emptied.
        /// </summary>
        private void ClearInputs()
        {
            lock (this.FilterLock)
            {
                if (inputs != null)
                {
                    for (int i = 0; i < inputs.Length; i++)
                    {
                        inputs[i].ClearBuffer();
                    }
                }
            }
        }
        #endregion
        #region public functions
        /// <summary>
        /// Accepts only audio with a PCM or IEEE float subtype. The format and channel names are
        /// recorded before the bit-depth check, so a 64-bit format is still accepted and OnReceive
        /// then bypasses ASIO for it. Any accepted format flags a full rebuild on the next sample.
        /// </summary>
        public override int CheckMediaType(AMMediaType pmt)
        {
            lock (this.FilterLock)
            {
                // Loads a driver on the first format negotiation so the property pages have a
                // driver to show.
                if (asioOut == null) this.InitializeAsio();
                if (!pmt.IsValid() || pmt.formatPtr == IntPtr.Zero) return COMHelper.VFW_E_TYPE_NOT_ACCEPTED;

                // Only accepting pcm audio
                if (pmt.majorType != MediaType.Audio) return COMHelper.VFW_E_TYPE_NOT_ACCEPTED;
                if (pmt.subType != MediaSubType.PCM && pmt.subType != MediaSubType.IEEE_FLOAT) return COMHelper.VFW_E_TYPE_NOT_ACCEPTED;

                var wfx = (WaveFormatEx)pmt;
                inputWaveFormat = WaveFormatExtensible.MarshalFromPtr(pmt.formatPtr);


                setChannelNames(wfx, pmt.formatPtr);


                if (wfx.wBitsPerSample >= 64)
                {
                    LastErrorMessage = "Sample Format not supported.";
                    updateData();
                    return COMHelper.S_OK;
                }
                needInit = true;

            }
            return COMHelper.S_OK;
        }


        /// <summary>
        /// Lets the base renderer handle each sample first, then feeds ASIO only when a driver is
        /// loaded. Non-audio, invalid and preroll samples end the stream instead of playing.
        /// </summary>
        public override int OnReceive(ref IMediaSampleImpl pSample)
        {
            if (this.InputWaveFormat.BitsPerSample >= 64)
            {
                if (this.asioOut != null) asioOut.Stop();
                return base.OnReceive(ref pSample);
            }
            if (needInit == true)
            {
                if (this.asioOut != null) asioOut.Stop();
                InitializeAsio();
                // needInit stays true when initialization failed, so every following sample
                // retries the setup.
                if (this.asioOut != null) needInit = false;
            }
            int hr = base.OnReceive(ref pSample);

            if (this.asioOut == null) return hr;
            IntPtr ptr;
            pSample.GetPointer(out ptr);
            if (this.InputPin.CurrentMediaType.majorType != MediaType.Audio)
            {

                ClearPendingSample();
                SendEndOfStream();

                CancelNotification();
                return hr;
            }

            if (!pSample.IsValid)
            {

                ClearPendingSample();
                SendEndOfStream();
                CancelNotification();
                return hr;
            }
            if (pSample.IsPreroll() == COMHelper.S_OK)
            {

                ClearPendingSample();
                SendEndOfStream();
                CancelNotification();
                return hr;
            }
            lock (this.FilterLock)
            {

                int length = pSample.GetActualDataLength();
                _data = new byte[length];
                Marshal.Copy(ptr, _data, 0, length);

                // All input bit depths are converted to interleaved 32-bit floats before the
                // channels are split.
                float[] floatbufferLeft = NAudio.Utils.SampleConverter.ConvertToIeee(this.InputWaveFormat, _data);
                int bufferlength = floatbufferLeft.Length / InputWaveFormat.Channels;
                float[][] floatbufferChannels = new float[InputWaveFormat.Channels][];
                for (int c = 0; c < floatbufferChannels.Length; c++)
                {
                    floatbufferChannels[c] = new float[bufferlength];
                }

                // Deinterleaves by index: with 2 channels, element 5 goes to channel 5 % 2 = 1 at
                // frame 5 / 2 = 2.
                for (int i = 0; i < floatbufferLeft.Length; i++)
                {
                    floatbufferChannels[i % InputWaveFormat.Channels][i / inputWaveFormat.Channels] = floatbufferLeft[i];
                }
                for (int c = 0; c < floatbufferChannels.Length; c++)
                {
                    inputs[c].AddSamples(floatbufferChannels[c], 0, floatbufferChannels[c].Length);

                }
                if (asioOut != null)
                {
                    // Playback starts with the first buffered sample after a setup and is not
                    // restarted while already running.
                    if (asioOut.PlaybackState != PlaybackState.Playing)
                    {
                        asioOut.Play();
                    }
                }
            }
            return hr;
        }
        /// <summary>
        /// A new run always rebuilds the pipeline and drops audio left from the previous run.
        /// </summary>
        public override int OnStartStreaming()
        {
            lock (PlaySyncObject)
            {
                needInit = true;
                ClearInputs();
            }
            return COMHelper.NOERROR;


        }

        public override int Pause()
        {
            int hr;
            lock (PlaySyncObject)
            {
                hr = base.Pause();
                // Output stops before the buffers are cleared, and the driver is released. The
                // next samples then need a fresh setup. FilterLock keeps OnReceive from using the
                // driver meanwhile.
                lock (this.FilterLock)
                if (this.asioOut != null)
                {
                    asioOut.Stop();
                    ClearInputs();
                    asioOut.Dispose();
                    asioOut = null;
                }
            }
            return hr;
        }

        /// <summary>
        /// Like Pause, but it also flags a rebuild for the next sample.
        /// </summary>
        public override int Stop()
        {
            int hr;
            lock (PlaySyncObject)
            {
                hr = base.Stop();

                lock (this.FilterLock)
                if (asioOut != null)
                {
                    asioOut.Stop();
                    ClearInputs();
                    asioOut.Dispose();
                    asioOut = null;
                }
                needInit = true;
            }
            return hr;

        }
        /// <summary>
        /// Releases the driver at the end of the stream, so remaining buffered audio is dropped
        /// rather than played out.
        /// </summary>
        public override int EndOfStream()
        {
            int hr;
            lock (PlaySyncObject)
            {
                hr = base.EndOfStream();

                lock (this.FilterLock)
                if (this.asioOut != null)
                {
                    asioOut.Stop();
                    ClearInputs();
                    asioOut.Dispose();
                    asioOut = null;
                }
                needInit = true;
            }
            return hr;

        }

        /// <summary>
        /// not used. Needed when its an inpin filter.
        /// </summary>
        /// <param name="pMediaSample"></param>
        /// <returns></returns>
        public override int DoRenderSample(ref IMediaSampleImpl pMediaSample)
        {
            return COMHelper.NOERROR;
        }

        #endregion
        #region IBasicAudio



        /// <summary>
        ///  Volume float 0..1 : 0 silent -> 1 loud
        ///  Logarithmic decibel lVolume -10000..0 : -10000 silent -> 0 loud
        /// </summary>
        /// <param name="lVolume"></param>
        /// <returns></returns>
        public int put_Volume(int lVolume)
        {
            // Maps the DirectShow range to a linear gain: -1000 gives 0.9 to the power 10 ≈ 0.349,
            // -10000 gives 0 and 0 gives 1. Values outside the range are clamped to 0..1.
            float volumemaster = (float)System.Math.Pow((lVolume + 10000f) / 10000f, 10);

            volumemaster = volumemaster > 1 ? 1 : (volumemaster < 0 ? 0 : volumemaster);

            masterVolume.setMasterVolume(volumemaster);
            return COMHelper.S_OK;
        }

        /// <summary>
        /// Volume float 0..1 : 0 silent -> 1 loud
        /// Logarithmic decibel lVolume -10000..0 : -10000 silent -> 0 loud
        /// </summary>
        /// <param name="plVolume"></param>
        /// <returns></returns>
        public int get_Volume(out int plVolume)
        {
            // The inverse of put_Volume: with the master volume at 1 this reports 0, the loudest
            // DirectShow value, and at 0 it reports -10000.
            int ret = (int)Math.Round(10000 * Math.Pow(masterVolume.getMasterVolume(), 0.1) - 10000);
            // For a gain of 0.349: 10000 × 0.9 − 10000 = −1000, matching the put_Volume example.
            plVolume = ret;
            return COMHelper.S_OK;
        }

        /// <summary>
        /// Balance is accepted and ignored; get_Balance always reports the centre, 0.
        /// </summary>
        public int put_Balance(int lBalance)
        {
            return COMHelper.S_OK;
        }

        public int get_Balance(out int plBalance)
        {
            plBalance = 0;
            return COMHelper.S_OK;
        }

        #endregion


        ~MultiChannelAsioRenderer()
        {

        }

        /// <summary>
        /// The result of CheckMediaType is discarded, so this reports success even for a rejected
        /// type.
        /// </summary>
        public int SetFormat([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt)
        {
            CheckMediaType(pmt);
            return COMHelper.NOERROR;


        }

        /// <summary>
        /// Returns a new, empty media type rather than the negotiated format.
        /// </summary>
        public int GetFormat(out AMMediaType pmt)
        {
            pmt = new AMMediaType();
            return COMHelper.NOERROR;
        }
    }
}
