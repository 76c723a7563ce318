/*
 * Implements a COM-visible DirectShow audio renderer filter that takes PCM or IEEE float input,
 * routes each input channel through a channel mapping, per-channel volumes, a master volume and a
 * virtual speaker room, and plays the result on an ASIO or WASAPI device through an AudioOutput
 * object. CheckMediaType records the input format and calls Initialize, which runs SelectDriver to
 * build the DSP chain and then InitDriver to attach that chain to the device, with a resampler if
 * needed. OnReceive converts each media sample to floats, splits it into per-channel input buffers
 * and starts playback when needed. Pause, Stop and EndOfStream clear those buffers and release the
 * device. Driver choice, sample rate, mappings and volumes are kept per user in the registry and
 * reloaded whenever a driver is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using NAudio.Wave;
using NAudio.Dsp;
using NAudio.Utils;
using NAudio.Wave.SampleProviders;
using NAudio.CoreAudioApi;
using Portable.Licensing;
using Sonic;
using MultichannelAudioRenderer.GUI;
using System.Runtime.ExceptionServices;
using DirectShow;
using DirectShow.BaseClasses;
using System.IO;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace MultichannelAudioRenderer {
    /// <summary>
    /// The Multichannel Audio Renderer displays all necessary dialog and form controls and serves as COM DirectShow Filter Interface.
    /// It should always be initialized using CreateInstance to ensure a proper COM setup and registration.
    /// </summary>
    [ComVisible(true)]
    [Guid("8DE31E85-10FC-4088-8861-E0EC8E70744A")]
    [AMovieSetup("Multichannel Asio Renderer Filter", Merit.Preferred, "E0F158E1-CB04-11d0-BD4E-00A0C911CE86")]
    [PropPageSetup(typeof(DriverForm), typeof(FFTPropertyPage), typeof(VolumeForm), typeof(ChannelMappingForm), typeof(VirtualSpeakerForm), typeof(AboutForm))]
    public class MultichannelAudioRenderer : BaseRendererFilter, IBasicAudio, IAMFilterMiscFlags, IMultichannelAudioRenderer, IDisposable {

        private const string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABJm5vQpMo/Bo7LQOFKVa7eakkKPsyhJ959Tm4veQblC7zGEwDlLj1DaLnxF5SFFWiXpjkJeAulQNjmSHbQJZRKc=";
        private Portable.Licensing.License portableLicense = null;
        private string license = "";
        public License PortableLicense { get { return portableLicense; } }

        const uint WAVE_FORMAT_PCM = 1;

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Raw bytes of the latest media sample; OnReceive allocates a fresh array for each sample.
        /// </summary>
        private byte[] _data;
        /// <summary>
        /// Serialized state read from the registry by LoadDependentFromRegistry and applied by
        /// SelectDriver after it builds new processors; each stays null when no value is stored.
        /// </summary>
        private byte[] _channelMappingData;
        private byte[] _volumesData;
        private byte[] _virtualSpeakerRoomData;
        private List<SPEAKER> channelNames;
        public List<SPEAKER> ChannelNames { get { return channelNames; } }

        public event EventHandler<MultichannelAudioRendererEventArgs> updateData;
        /// <summary>
        /// Lets processUpdateData start the updateData handlers with BeginInvoke, so the caller
        /// does not wait for the GUI.
        /// </summary>
        private delegate void AsyncUpdateData(object sender, MultichannelAudioRendererEventArgs e);

        public AudioOutput audioOut = null;
        WaveFormat inputWaveFormat = null;
        WaveFormat outputWaveFormat = null;
        /// <summary>
        /// One buffer per input channel, obtained from AudioOutput.RegisterBuffers. OnReceive fills
        /// them and the DSP sample provider reads them.
        /// </summary>
        BufferedSampleProvider[] inputs;
        DSPSampleProvider dspSampleProvider;
        /// <summary>
        /// volumeProcessor holds the user's per-output volumes. volumeProcessorSpeakerRoom is
        /// handed to the virtual speaker room by reference, and it is toggled through its Enabled
        /// flag.
        /// </summary>
        VolumeProcessor volumeProcessor;
        VolumeProcessor volumeProcessorSpeakerRoom;
        VirtualSpeakerRoom virtualSpeakerRoom;
        /// <summary>
        /// Guards driver setup, start and stop of playback; receiveLock separately keeps OnReceive
        /// calls from running at the same time.
        /// </summary>
        public object PlaySyncObject = new object();
        private object receiveLock = new object();

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch blocks in this method also catch
        /// corrupted-state exceptions such as access violations, so a failure in RemoveFilter does
        /// not end the process.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public override void Dispose() {
            // Stop runs first so the device and buffers are released before the filter leaves the
            // graph.
            Stop();
            WaitForReceiveToComplete();
            try {
                if (FilterGraph != null) {
                    FilterGraph.RemoveFilter(this);
                }
            } catch (Exception) { }

            if (audioOut != null) {
                audioOut.Dispose();
                audioOut = null;
            }
            // Forces a collection and waits for finalizers so that released COM and driver objects
            // are finalized before Dispose returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        ~MultichannelAudioRenderer() {
        }

        private string driverName;
        public string DriverName {
            get { return driverName; }
            set {
                // An empty name is ignored. A changed name is saved and then either fully
                // reinitializes the stream or only rebuilds the driver setup when not streaming.
                if (value.Length == 0)
                    return;
                if (driverName.Equals(value) == false) {
                    driverName = value;
                    SaveToRegistry();
                    if (IsStreaming) {
                        Initialize();
                    } else
                        SelectDriver();
                }
            }
        }

        private int desiredOutputSampleRate;
        public int DesiredOutputSampleRate {
            get { return desiredOutputSampleRate; }
            set {
                // Zero means no fixed rate. SelectDriver then uses the device's best rate for the
                // input. The value is saved per driver under DesiredOutputSampleRate_ plus the
                // driver name.
                if (desiredOutputSampleRate != value) {
                    desiredOutputSampleRate = value;
                    SaveRegKey("DesiredOutputSamplerate_" + driverName, desiredOutputSampleRate);
                    if (IsStreaming) {
                        Initialize();
                    } else
                        SelectDriver();
                }
            }
        }

        public AudioClientShareMode WasApiMode {
            get {
                // Reports Shared when there is no output object, which matches the default
                // LoadFromRegistry applies.
                if (audioOut == null)
                    return AudioClientShareMode.Shared;
                return audioOut.WasApiMode;
            }
            set {
                if (audioOut == null)
                    return;
                // The output is disposed before the mode changes, so the next Initialize or
                // SelectDriver opens the device in the new mode; the mode is stored as the enum's
                // name.
                if (value != audioOut.WasApiMode) {
                    audioOut.Dispose();
                    audioOut.WasApiMode = value;
                    SaveRegKey("WasApiMode", value);
                    if (IsStreaming) {
                        Initialize();
                    } else
                        SelectDriver();
                }
            }
        }

        private string lastErrorMessage = "";
        public string LastErrorMessage { get { return lastErrorMessage; } }

        private RendererError lastErrorCode = RendererError.NoError;
        public RendererError LastErrorCode { get { return lastErrorCode; } }

        private MasterVolumeProcessor masterVolume = new MasterVolumeProcessor();
        public MasterVolumeProcessor MasterVolume { get { return masterVolume; } }

        public VolumeProcessor Volumes { get { return volumeProcessor; } }
        public VirtualSpeakerRoom SpeakerRoom { get { return virtualSpeakerRoom; } }

        public WaveFormat InputWaveFormat { get { return inputWaveFormat; } }
        public WaveFormat OutputWaveFormat { get { return outputWaveFormat; } }
        
            
        private void ConfigureLogging() {
            // The log folder sits next to the executing assembly; CodeBase is a URI, so its path
            // is unescaped before taking the directory.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            var config = new LoggingConfiguration();

            var consoleTarget = new OutputDebugStringTarget();

            var fileTarget = new FileTarget();
            // IntPtr.Size is 8 only in a 64-bit process, so 64-bit and 32-bit hosts write separate
            // log files.
            if (IntPtr.Size == 8) {
                fileTarget.FileName = path + "/logs/MultiChannelASIORendererx64.log";
            } else {
                fileTarget.FileName = path + "/logs/MultiChannelASIORendererx86.log";
            }
            fileTarget.Layout = "[${date:format=HH\\:mm\\:ss}]: ${message}\n ${exception:format=StackTrace,Data}\n";
            consoleTarget.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${message} ${exception:format=StackTrace,Data}";

            config.AddTarget("console", consoleTarget);
            config.AddTarget("file", fileTarget);
            // Both targets get every message at Trace level and above.
            config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Trace, consoleTarget));
            config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Trace, fileTarget));
            NLog.LogManager.Configuration = config;
        }

        void SaveRegKey(string keyName, object value) {
            if (value == null) return;
            // CreateSubKey opens the per-user key, creating it if absent. Values are stored as
            // their ToString text, so readers must parse them back.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MultiChannelAsioRenderer");
            key.SetValue(keyName, value.ToString());
            key.Close();
            key.Dispose();
        }

        /// <summary>
        /// Passes the object straight to SetValue, so a byte[] is stored as binary data, while
        /// other types such as bool are stored by the registry API as their text.
        /// </summary>
        void SaveBinRegKey(string keyName, object value) {
            if (value == null) return;
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MultiChannelAsioRenderer");
            key.SetValue(keyName, value);
            key.Close();
            key.Dispose();
        }

        /// <summary>
        /// Uses CreateSubKey rather than OpenSubKey so the key always exists and GetValue can be
        /// called. A missing value yields defaultValue.
        /// </summary>
        object LoadRegKey(string keyName, object defaultValue) {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MultiChannelAsioRenderer");
            object value = key.GetValue(keyName);
            key.Close();
            key.Dispose();
            if (value == null)
                return defaultValue;
            return value;
        }

        
        public void LoadFromRegistry() {
            // Without an output object nothing is read, and driverName keeps its previous value.
            if (audioOut == null)
                return;
            if (DriverList == null || DriverList.Count() == 0) {
                driverName = "";
            } else {
                string driver = "";
                // The driver choice is kept separately for 64-bit and 32-bit processes, because
                // each may see a different set of drivers.
                if (IntPtr.Size == 8) {
                    driver = (string)LoadRegKey("DriverName_x64", DriverList.First().DeviceNameType);
                } else {
                	driver = (string)LoadRegKey("DriverName", DriverList.First().DeviceNameType);
                }
                // A stored driver that no longer exists is replaced by the first listed device.
                if (audioOut.DriverExists(driver)) {
                    driverName = driver;
                } else {
                    driverName = audioOut.DeviceList.First().DeviceNameType;
                }
            }

            // MasterVolume was saved as text, so it is parsed back; with no stored value the
            // default 1.0 gives full volume.
            masterVolume.setMasterVolume(float.Parse(LoadRegKey("MasterVolume", 1.0f).ToString()));
            if (audioOut != null) {
                // Any stored text other than Exclusive, in any letter case, selects Shared.
                audioOut.WasApiMode = LoadRegKey("WasApiMode", AudioClientShareMode.Shared).ToString().Equals("Exclusive", StringComparison.InvariantCultureIgnoreCase) ? AudioClientShareMode.Exclusive : AudioClientShareMode.Shared;
            }
        }

        public void LoadDependentFromRegistry() {
            // Read before the driver is selected, because SelectDriver needs it to choose the
            // output rate.
            desiredOutputSampleRate = int.Parse(LoadRegKey("DesiredOutputSamplerate_" + driverName, 0).ToString());
        }

        public void LoadDependentFromRegistry(int nInputChannels, int nOutputChannels) {
            // The channel mapping key includes both channel counts, e.g.
            // ChannelMapping_<driver>_6_8 for 6 inputs and 8 outputs, so each combination keeps
            // its own routing. Volumes and the speaker room are keyed by driver only.
            _channelMappingData = (byte[])LoadRegKey("ChannelMapping_" + driverName + "_" + nInputChannels + "_" + nOutputChannels, null);
            _volumesData = (byte[])LoadRegKey("Volumes_" + driverName, null);
            _virtualSpeakerRoomData = (byte[])LoadRegKey("SpeakerRoom_" + driverName, null);
            if (volumeProcessorSpeakerRoom != null) {
                // The flag was stored as text such as True or False, which bool.Parse reads back.
                volumeProcessorSpeakerRoom.Enabled = bool.Parse(LoadRegKey("SpeakerroomEnabled_" + driverName, false).ToString());
            }
        }

        public void SaveToRegistry() {
            // Only the driver name, for the current process bitness, and the master volume are
            // saved here; routing and volumes are saved by SaveDependantToRegistry.
            if (driverName == null)
                return;
            if (IntPtr.Size == 8) {
                SaveRegKey("DriverName_x64", driverName);
            } else {
                SaveRegKey("DriverName", driverName);
            }
            SaveRegKey("MasterVolume", masterVolume.getMasterVolume());
           
        }

        /// <summary>
        /// Writes the settings that depend on the selected driver and channel counts, using the
        /// same key names that LoadDependentFromRegistry reads. Each part is skipped while its
        /// processor is null.
        /// </summary>
        public void SaveDependantToRegistry(int nInputChannels, int nOutputChannels) {
            SaveRegKey("MasterVolume", masterVolume.getMasterVolume());
            if (dspSampleProvider != null)
                SaveBinRegKey("ChannelMapping_" + driverName + "_" + nInputChannels + "_" + nOutputChannels, dspSampleProvider.SerializeChannelMapping());
            if (volumeProcessor != null)
                SaveBinRegKey("Volumes_" + driverName, volumeProcessor.Serialize());
            if (virtualSpeakerRoom != null) 
                SaveBinRegKey("SpeakerRoom_" + driverName, virtualSpeakerRoom.Serialize());
            if (volumeProcessorSpeakerRoom != null) 
                SaveBinRegKey("SpeakerroomEnabled_" + driverName, volumeProcessorSpeakerRoom.Enabled);
        }

        /// <summary>
        /// Holds the most recently constructed instance; creating a new renderer disposes the
        /// previous one, so only one instance drives the audio device.
        /// </summary>
        private static MultichannelAudioRenderer ri = null;

        public MultichannelAudioRenderer() : base("MultiChannel Asio Renderer Filter") {
            if(ri != null) {
                ri.Dispose();
            }
            ri = this;
            // Raises the whole host process to real-time priority as soon as the filter is
            // created.
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.RealTime;
            audioOut = new AudioOutput(AudioOutputDeviceType.AsioDevice);

            LoadFromRegistry();
            
        }

        protected override int OnInitializePins() {
            // The filter has a single input pin; this class calls it InputPin when registering the
            // channel buffers.
            AddPin(new AudioInputPin("In", this));
            return (int)NOERROR;
        }

        override public int JoinFilterGraph(IntPtr pGraph, string pName) {
            return base.JoinFilterGraph(pGraph, pName);
        }

        public override int GetPages(out DsCAUUID pPages) {
            int res;
            // Property pages are listed under the filter lock so they are not read while the
            // filter's state changes.
            lock (FilterLock) {
                res = base.GetPages(out pPages);
            }
            return res;
        }

        public DSPSampleProvider DSPProvider { get { return dspSampleProvider; } }
        /// <summary>
        /// Both return an empty value (0 or null) before an output object exists.
        /// </summary>
        public int OutputChannelCount { get { if (audioOut != null) return audioOut.DriverOutputChannelCount; return 0; } }
        public List<AudioOutputDevice> DriverList { get { if (audioOut != null) return audioOut.DeviceList; return null; } }

        public void processUpdateData() {
            if (updateData != null) {
                // Handlers run asynchronously and get a new event args object built from this
                // renderer; the caller does not wait for them.
                new AsyncUpdateData(updateData).BeginInvoke(this, new MultichannelAudioRendererEventArgs(this), null, null);
            }
        }

        public void createNewSpeakerRoom() {
            if (dspSampleProvider != null) {
                // The previous room is disposed before the new one replaces it. The new room is
                // sized to the DSP provider's mapped channel count and subscribes to its
                // fftCalculated event.
                if (virtualSpeakerRoom != null) {
                    virtualSpeakerRoom.Dispose();
                }
                virtualSpeakerRoom = new VirtualSpeakerRoom(dspSampleProvider, dspSampleProvider.getMappedChannelCount());
                virtualSpeakerRoom.setVolumeProcessor(ref volumeProcessorSpeakerRoom);
                dspSampleProvider.fftCalculated += new EventHandler<FftEventArgs>(virtualSpeakerRoom.updateFFTData);
            }
        }

        private bool SelectDriver() {
            if (audioOut == null)
                return false;
            // Returns false until CheckMediaType has stored an input format, because the output
            // format and buffers are derived from it.
            if (inputWaveFormat == null)
                return false;
            audioOut.Stop();
            // Busy-waits in 1 ms steps until the device really reports Stopped before buffers and
            // processors are replaced.
            while (audioOut.PlaybackState != PlaybackState.Stopped)
                Thread.Sleep(1);
            ClearInputs();

            // Loads the per-driver sample rate before the output format is chosen below.
            LoadDependentFromRegistry();

            RendererError err = audioOut.SelectDriverByDeviceNameType(driverName);
            // On failure the error is recorded and listeners are notified, and the previous DSP
            // chain stays untouched.
            if (err != RendererError.NoError) {
                lastErrorMessage = err.ToText();
                lastErrorCode = err;

                logger.Trace("SelectDriver: " + LastErrorMessage);

                processUpdateData();
                return false;
            }

            // A fresh master volume processor is loaded from the registry each time a driver is
            // selected; put_Volume and setMasterVolume act on this new object.
            masterVolume = new MasterVolumeProcessor();
            masterVolume.setMasterVolume(float.Parse(LoadRegKey("MasterVolume", 1.0f).ToString()));
            // E.g. input at 44100 Hz on a device whose best matching rate is 48000 gives 48000,
            // unless a nonzero desired rate was set, which always wins.
            int sampleRate = audioOut.GetBestSampleRate(inputWaveFormat.SampleRate);
            if (desiredOutputSampleRate != 0)
                sampleRate = desiredOutputSampleRate;
            // WASAPI keeps the device mix format and only its rate is changed. Other device types
            // get 32-bit extensible output with one channel per driver output.
            if (audioOut.CurrentDeviceType == AudioOutputDeviceType.WasApiDevice) {
                outputWaveFormat = audioOut.getWasApiMixFormat();
                outputWaveFormat.SampleRate = sampleRate;
            } else {
                outputWaveFormat = new NAudio.Wave.WaveFormatExtensible(sampleRate, 32, audioOut.DriverOutputChannelCount);
            }
            // Loaded only now because the channel mapping key needs the output channel count just
            // computed.
            LoadDependentFromRegistry(inputWaveFormat.Channels, outputWaveFormat.Channels);

            if (dspSampleProvider != null) {
                dspSampleProvider.Dispose();
                dspSampleProvider = null;
            }
            // The old DSP provider is already disposed at this point, so on this error
            // dspSampleProvider stays null and the mapping and volume methods report
            // NoSampleProvider.
            if (!audioOut.IsSampleRateSupported(outputWaveFormat.SampleRate)) {
                lastErrorCode = RendererError.SampleRateNotSupported;
                lastErrorMessage = lastErrorCode.ToText();
                processUpdateData();
                return false;
            }
            inputs = audioOut.RegisterBuffers(InputPin, inputWaveFormat.Channels, inputWaveFormat.SampleRate);
            dspSampleProvider = new DSPSampleProvider(this, inputs, outputWaveFormat.Channels);
            dspSampleProvider.setMasterVolumeProcessor(masterVolume);

            
            // The user volume processor is added to the DSP chain before the speaker-room
            // processor.
            volumeProcessor = new VolumeProcessor(outputWaveFormat.Channels);
            volumeProcessor.Enabled = true;

            volumeProcessorSpeakerRoom = new VolumeProcessor(outputWaveFormat.Channels);
            dspSampleProvider.addSampleProcessor(volumeProcessor);
            dspSampleProvider.addSampleProcessor(volumeProcessorSpeakerRoom);
            // Stored volumes are applied only after the processors exist; without a stored mapping
            // the provider's default routing is used.
            if (_volumesData != null)
                volumeProcessor.DeSerialize(_volumesData);
            if (_channelMappingData != null) {
                dspSampleProvider.DeSerializeChannelMapping(_channelMappingData);
            } else {
                dspSampleProvider.setDefaultChannelMapping();
            }
            createNewSpeakerRoom();
            // The speaker room is restored after createNewSpeakerRoom; its volume processor is
            // then linked again so the restored state drives the shared speaker-room processor.
            if (_virtualSpeakerRoomData != null) {
                virtualSpeakerRoom.DeSerialize(_virtualSpeakerRoomData);
                virtualSpeakerRoom.setVolumeProcessor(ref volumeProcessorSpeakerRoom);
            }
            lastErrorMessage = "Driver initialized successfully.";
            lastErrorCode = RendererError.NoError;
            processUpdateData();
            return true;
        }

        /// <summary>
        /// Needs SelectDriver to have succeeded first, since it reads dspSampleProvider and
        /// outputWaveFormat.
        /// </summary>
        private RendererError InitDriver() {
            if (audioOut == null)
                return RendererError.DriverError;
            IWaveProvider outprovider = null;
            // The resampler runs only when the rates differ, e.g. 44100 Hz input on a 48000 Hz
            // output. With equal rates the DSP output goes straight to the device.
            if (inputWaveFormat.SampleRate != outputWaveFormat.SampleRate) {
                outprovider = new WdlResamplingSampleProvider(dspSampleProvider, outputWaveFormat.SampleRate).ToWaveProvider();
            } else {
                outprovider = dspSampleProvider.ToWaveProvider();
            }
            // For WASAPI the provider's format is overwritten with the device mix format chosen in
            // SelectDriver.
            if (audioOut.CurrentDeviceType == AudioOutputDeviceType.WasApiDevice) {
                outprovider.WaveFormat = outputWaveFormat;
            }
            return audioOut.InitInternal(outprovider);
        }

        public void Initialize() {
            // Driver selection and device setup run under PlaySyncObject so OnReceive cannot start
            // playback on a half-built chain.
            lock (PlaySyncObject) {
                if (!SelectDriver())
                    return;
                RendererError err = InitDriver();
                if (err == RendererError.NoError) {
                    lastErrorMessage = "Driver initialized successfully.";
                } else {
                    lastErrorMessage = err.ToText();
                    logger.Trace("Initialize: " + LastErrorMessage);
                }
                lastErrorCode = err;
            }
            // Listeners are notified and settings saved outside the lock.
            processUpdateData();
            SaveToRegistry();
        }

        void setChannelNames(IntPtr formatPtr) {
            channelNames = new List<SPEAKER>();
            WaveFormat wf = WaveFormat.MarshalFromPtr(formatPtr);
            // For extensible formats a speaker is listed when every bit of its SPEAKER value is
            // set in the channel mask.
            if (wf.Encoding == WaveFormatEncoding.Extensible) {
                NAudio.Wave.WaveFormatExtensible wfext = (NAudio.Wave.WaveFormatExtensible)WaveFormat.MarshalFromPtr(formatPtr);
                foreach (var speaker in Enum.GetValues(typeof(SPEAKER))) {
                    if (((uint)wfext.dwChannelMask & (uint)speaker) == (uint)speaker) {
                        channelNames.Add((SPEAKER)speaker);
                    }
                }

            } else {
                // Other formats have no mask, so the first Channels values in the order
                // Enum.GetValues returns are used. Channels beyond the enum's count are named by
                // casting their index.
                Array arr = Enum.GetValues(typeof(SPEAKER));
                for (int i = 0; i < wf.Channels; i++) {
                    if (i < arr.Length) {
                        channelNames.Add((SPEAKER)arr.GetValue(i));
                    } else
                        channelNames.Add((SPEAKER)i);
                }
            }
        }

        /// <summary>
        /// Empties the DSP provider's buffer and each input channel buffer so stale audio is not
        /// played after a restart or format change; both may still be null.
        /// </summary>
        public void ClearInputs() { 
            if (dspSampleProvider != null ) {
                dspSampleProvider.clearBuffer();
            }
            if (inputs == null) return;
            for(int i = 0; i < inputs.Length; i++) {
                inputs[i].ClearBuffer();
            }
        }

        override public int CheckMediaType(AMMediaType pmt) {
            lock (FilterLock) {
                // Only audio with a format block and a PCM or IEEE float subtype is accepted;
                // anything else is refused before any state changes.
                if (!pmt.IsValid() || pmt.formatPtr == IntPtr.Zero) {
                    return (int)VFW_E_TYPE_NOT_ACCEPTED;
                }
                if (pmt.majorType != MediaType.Audio) {
                    return (int)VFW_E_TYPE_NOT_ACCEPTED;
                }
                if (pmt.subType != MediaSubType.PCM && pmt.subType != MediaSubType.IEEE_FLOAT) {
                    return (int)VFW_E_TYPE_NOT_ACCEPTED;
                }
                // Accepting a type also stores it as the input format and sets up the whole
                // output, so each accepted media type triggers Initialize.
                inputWaveFormat = WaveFormat.MarshalFromPtr(pmt.formatPtr);
                setChannelNames(pmt.formatPtr);
                // Formats of 64 bits per sample or more are still accepted with S_OK but only
                // record an error. OnReceive then stops the output for such input.
                if (inputWaveFormat.BitsPerSample >= 64) {
                    lastErrorMessage = "Sample Format not supported by Driver.";
                    lastErrorCode = RendererError.SampleFormatNotSupported;
                    logger.Trace("CheckMediaType: " + LastErrorMessage);
                    processUpdateData();
                    return (int)S_OK;
                }
                Initialize();
            }
            return (int)S_OK;
        }

        public override int OnReceive(ref IMediaSampleImpl pSample) {
            lock (receiveLock){
            if (audioOut == null) {
                return base.OnReceive(ref pSample);
            }

            // With no buffers or an unsupported format the sample is passed to the base class and
            // the device is kept stopped.
            if (inputs == null || InputWaveFormat == null || InputWaveFormat.BitsPerSample >= 64) {
                audioOut.Stop();
                return base.OnReceive(ref pSample);
            }

            int res = base.OnReceive(ref pSample);
            long tEnd, tStart, tTime;

            StreamTime(out tTime);
            pSample.GetTime(out tStart, out tEnd);
            // A sample whose end time is already at or before the current stream time is late and
            // is dropped after the base class handles it.
            if (tTime >= tEnd)
                return res;

            IntPtr ptr;
            pSample.GetPointer(out ptr);
            int size = pSample.GetActualDataLength();
            _data = new byte[size];
            Marshal.Copy(ptr, _data, 0, size);
            // The raw bytes are converted to interleaved floats whatever the input encoding.
            float[] wavFormat = SampleConverter.ConvertToIeee(InputWaveFormat, _data);

            // Deinterleaves by index: with 2 channels and floats L0 R0 L1 R1 L2 R2, nSamples is 3
            // and element 3 (R1) goes to channel 3 % 2 = 1 at position 3 / 2 = 1.
            int nSamples = wavFormat.Length / InputWaveFormat.Channels;
            float[][] deinterlaced = new float[InputWaveFormat.Channels][];
            for (int i = 0; i < deinterlaced.Length; i ++) {
                deinterlaced[i] = new float[nSamples];
            }
            for (int i = 0; i < wavFormat.Length; i++) {
                deinterlaced[i % InputWaveFormat.Channels][i / InputWaveFormat.Channels] = wavFormat[i];
            }
            for (int i = 0; i < deinterlaced.Length; i++) {
                inputs[i].AddSamples(deinterlaced[i], 0, deinterlaced[i].Length);
            }
            try {
                // Playback starts on the first sample after setup, once a DSP provider exists,
                // unless the filter is stopped. Any exception from starting is ignored so the
                // sample is still reported as received.
                lock (PlaySyncObject) {
                    if (audioOut.PlaybackState != PlaybackState.Playing)
                        if (dspSampleProvider != null ) {
                            if (IsStopped) {
                                return res;
                            }
                            audioOut.Play();
                    }
                }
            } catch (Exception) {
            }
            return res;
            }
        }
        
        public override int OnStartStreaming() {
            lock (PlaySyncObject) {
                 // Each start of streaming clears old samples and rebuilds the driver and DSP
                 // chain from scratch.
                 ClearInputs();
                 Initialize();
            }
            return (int)NOERROR;
        }

        public override int Pause() {
            // The base state change happens first; then the buffers are cleared and the device is
            // stopped and released under PlaySyncObject.
            int res = base.Pause();
            lock (PlaySyncObject) {
                ClearInputs();
                if (audioOut != null) {
                    audioOut.Stop();
                    audioOut.Dispose();
                }
            }
            return res;
        }

        public override int Stop() {
            int res = base.Stop();
            lock (PlaySyncObject) {
                ClearInputs();
                if (audioOut != null) {
                    audioOut.Stop();
                    audioOut.Dispose();
                }
            }
            return res;
        }

        public override int EndOfStream() {
            int res = base.EndOfStream();
            lock (PlaySyncObject) {
                ClearInputs();
                // Calls Stop while already holding PlaySyncObject. This works because Monitor
                // locks are reentrant for the same thread.
                Stop();
                if (audioOut != null) {
                    audioOut.Stop();
                    audioOut.Dispose();
                }
            }
            return res;
        }

        public override int DoRenderSample(ref IMediaSampleImpl pMediaSample) {
            // Audio leaves through the buffers filled in OnReceive, so the base render callback
            // has nothing to do.
            return (int)NOERROR;
        }

        #region IBasicAudio Members

        public int put_Volume(int lVolume) {
            if (masterVolume == null)
                return (int)S_FALSE;
            // lVolume is in hundredths of a decibel, so the gain is 10^(lVolume/2000). E.g. -2000
            // gives 10^-1 = 0.1, and 0 gives full gain 1.
            float volume = lVolume == 0 ? 1f : (float)Math.Pow(10.0, (double)(lVolume / 2000f));
            masterVolume.setMasterVolume(volume);
            SaveToRegistry();
            return (int)S_OK;
        }

        public int get_Volume(out int plVolume) {
            if (masterVolume == null) {
                plVolume = 0;
                return (int)S_FALSE;
            }
            float volume = masterVolume.getMasterVolume();
            // Inverse of put_Volume: a gain of 0.1 gives log10(0.1) * 2000 = -2000, and exactly
            // 1.0 gives 0.
            plVolume = volume == 1.0 ? 0 : (int)(Math.Log10(volume) * 2000.0);
            return (int)S_OK;
        }

        public int put_Balance(int lBalance) {
            // Balance is not supported. Setting it changes nothing and reading it always gives 0,
            // the centred value.
            return (int)S_OK;
        }

        public int get_Balance(out int plBalance) {
            plBalance = 0;
            return (int)S_OK;
        }

        #endregion

        #region IAMFilterMiscFlags Members

        public int GetMiscFlags() {
            return 1; // AM_FILTER_MISC_FLAGS_IS_RENDERER;
        }

        #endregion


        //*********** IMultiChannelAudioRenderer interface implementation ********//
        public string[] getDriverNames() {
            // Returns the device name strings that setDriver and DriverName accept.
            return DriverList.Select(e => e.DeviceNameType).ToArray();
        }

        public RendererError setDriver(string driverName) {
            // Goes through the DriverName setter. An empty or unchanged name does nothing, and the
            // previous error code is returned.
            DriverName = driverName;
            return lastErrorCode;
        }
        public String getLastErrorMessage() {
            return LastErrorMessage;
        }
        public RendererError getLastErrorCode() {
            return LastErrorCode;
        }
        public int getInputChannelCount() {
            // No input connected yet: no channels, as the current filter reports.
            return inputWaveFormat == null ? 0 : inputWaveFormat.Channels;
        }
        public int getOutputChannelCount() {
            return OutputChannelCount;
        }

        /// <summary>
        /// Copies the common format fields into the DirectShow structure. The channel mask and
        /// subformat are copied only for extensible formats. cbSize is always written as 0.
        /// </summary>
        private DirectShow.WaveFormatExtensible NAudioWaveFormatToDirectShowWaveFormat(WaveFormat _wfx) {
            if (_wfx == null)
                return null;
            DirectShow.WaveFormatExtensible _wfex = new DirectShow.WaveFormatExtensible();
            if (_wfx.Encoding == WaveFormatEncoding.Extensible) {
                _wfex.dwChannelMask = (SPEAKER)((NAudio.Wave.WaveFormatExtensible)(_wfx)).dwChannelMask;
                _wfex.SubFormat = ((NAudio.Wave.WaveFormatExtensible)(_wfx)).SubFormat;
            }
            _wfex.Format.cbSize = 0;
            _wfex.Format.nAvgBytesPerSec = _wfx.AverageBytesPerSecond;
            _wfex.Format.nBlockAlign = (ushort)_wfx.BlockAlign;
            _wfex.Format.nChannels = (ushort)_wfx.Channels;
            _wfex.Format.nSamplesPerSec = _wfx.SampleRate;
            _wfex.Format.wBitsPerSample = (ushort)_wfx.BitsPerSample;
            _wfex.Format.wFormatTag = (ushort)_wfx.Encoding;
            _wfex.wReserved = 0;
            return _wfex;
        }

        public DirectShow.WaveFormatExtensible getInputWaveFormat() {
            return NAudioWaveFormatToDirectShowWaveFormat(inputWaveFormat);
        }
        public DirectShow.WaveFormatExtensible getOutputWaveFormat() {
            // Triggers driver selection when no output format exists yet. Without an input format
            // that selection does nothing, and the result stays null.
            if (OutputWaveFormat == null)
                SelectDriver();
            return NAudioWaveFormatToDirectShowWaveFormat(outputWaveFormat);
        }

        /// <summary>
        /// The matrix is indexed [output, input]. The existing mapping dictionary is cleared and
        /// refilled; e.g. with 8 outputs and 2 inputs, matrix[2,0] true gives mapping[2] = [0].
        /// Entries outside the current channel counts are ignored.
        /// </summary>
        public RendererError setChannelMapping(bool[,] matrix) {
            RendererError err = RendererError.NoError;
            if (dspSampleProvider == null)
                return RendererError.NoSampleProvider;
            if (dspSampleProvider.ChannelMapping == null)
                return RendererError.NoChannelMapping;
            Dictionary<int, List<int>> channelMapping = dspSampleProvider.ChannelMapping;
            channelMapping.Clear();
            for (int op = 0; op < matrix.GetLength(0); op++) {
                for (int ip = 0; ip < matrix.GetLength(1); ip++) {
                    if (matrix[op, ip] && op < OutputChannelCount && ip < inputWaveFormat.Channels) {
                        if (!channelMapping.ContainsKey(op)) {
                            channelMapping.Add(op, new List<int>());
                        }
                        if (channelMapping[op] == null) {
                            channelMapping[op] = new List<int>();
                        }
                        channelMapping[op].Add(ip);
                    }
                }
            }
            if (inputWaveFormat != null && outputWaveFormat != null) {
                SaveDependantToRegistry(inputWaveFormat.Channels, outputWaveFormat.Channels);
            }
            return err;
        }
        public RendererError getChannelMapping(out bool[,] matrix) {
            matrix = null;
            if (inputWaveFormat == null)
                return RendererError.NoInputFormat;
            // The matrix is allocated before the provider checks, so on NoSampleProvider or
            // NoChannelMapping the caller still gets an all-false matrix of outputs by inputs.
            matrix = new bool[OutputChannelCount, inputWaveFormat.Channels];
            if (dspSampleProvider == null)
                return RendererError.NoSampleProvider;
            if (dspSampleProvider.ChannelMapping == null)
                return RendererError.NoChannelMapping;
            Dictionary<int, List<int>> channelMapping = dspSampleProvider.ChannelMapping;
            if (channelMapping == null)
                return RendererError.NoChannelMapping;
            for (int op = 0; op < OutputChannelCount; op++) {
                for (int ip = 0; ip < inputWaveFormat.Channels; ip++) {
                    matrix[op, ip] = channelMapping.ContainsKey(op) && channelMapping[op].Contains(ip);
                }
            }
            return RendererError.NoError;
        }
        public RendererError ConnectInputToOutput(int inputChannel, int outputChannel) {
            if (dspSampleProvider == null)
                return RendererError.NoSampleProvider;
            // The change is saved to the registry only when both formats are known, whatever error
            // the provider returned.
            RendererError err = dspSampleProvider.ConnectInputToOutput(inputChannel, outputChannel);
            if (inputWaveFormat != null && outputWaveFormat != null) {
                SaveDependantToRegistry(inputWaveFormat.Channels, outputWaveFormat.Channels);
            }
            return err;
        }
        public RendererError DisconnectInputFromOutput(int inputChannel, int outputChannel) {
            if (dspSampleProvider == null)
                return RendererError.NoSampleProvider;
            RendererError err = dspSampleProvider.DisconnectInputFromOutput(inputChannel, outputChannel);
            if (inputWaveFormat != null && outputWaveFormat != null) {
                SaveDependantToRegistry(inputWaveFormat.Channels, outputWaveFormat.Channels);
            }
            return err;
        }
        public RendererError getOutputVolumes(out float[] volumes) {
            volumes = null;
            if (volumeProcessor == null || volumeProcessor.Volumes == null)
                return RendererError.NoVolumeProcessor;
            // Returns a copy, so changing the array does not touch the processor. On a channel
            // count mismatch the copy is still returned, together with the error code.
            volumes = (float[])volumeProcessor.Volumes.Clone();
            if (volumes.Count() != OutputChannelCount)
                return RendererError.InvalidOutputChannelCount;
            return RendererError.NoError;
        }

        public RendererError setOutputVolumes(float[] volumes) {
            if (volumeProcessor == null || volumeProcessor.Volumes == null)
                return RendererError.NoVolumeProcessor;
            // All given volumes are applied before the length check. On a mismatch the error is
            // returned and nothing is saved.
            for (int i = 0; i < volumes.Length; i++) {
                volumeProcessor.setVolume(i, volumes[i]);
            }
            if (volumeProcessor.Volumes.Count() != volumes.Length)
                return RendererError.InvalidOutputChannelCount;
            if (inputWaveFormat != null && outputWaveFormat != null) {
                SaveDependantToRegistry(inputWaveFormat.Channels, outputWaveFormat.Channels);
            }
            return RendererError.NoError;
        }

        public RendererError getOutputVolume(int channel, out float volume) {
            volume = 0.0f;
            if (volumeProcessor == null || volumeProcessor.Volumes == null)
                return RendererError.NoVolumeProcessor;
            // Only the upper bound is checked here.
            if (channel >= volumeProcessor.Volumes.Count())
                return RendererError.InvalidOutputChannel;
            volume = volumeProcessor.getVolume(channel);
            return RendererError.NoError;
        }

        public RendererError setOutputVolume(int channel, float volume) {
            if (volumeProcessor == null || volumeProcessor.Volumes == null)
                return RendererError.NoVolumeProcessor;
            if (channel >= volumeProcessor.Volumes.Count())
                return RendererError.InvalidOutputChannel;
            volumeProcessor.setVolume(channel, volume);
            if (inputWaveFormat != null && outputWaveFormat != null) {
                SaveDependantToRegistry(inputWaveFormat.Channels, outputWaveFormat.Channels);
            }
            return RendererError.NoError;
        }
        public RendererError getMasterVolume(out float volume) {
            volume = 0.0f;
            if (masterVolume == null)
                return RendererError.NoMasterVolumeProcessor;
            volume = masterVolume.getMasterVolume();
            return RendererError.NoError;
        }

        /// <summary>
        /// Changes the current master volume processor; SelectDriver replaces it with a freshly
        /// loaded one on the next driver setup.
        /// </summary>
        public RendererError setMasterVolume(float volume) {
            if (masterVolume == null)
                return RendererError.NoMasterVolumeProcessor;
            masterVolume.setMasterVolume(volume);
            if (inputWaveFormat != null && outputWaveFormat != null) {
                SaveDependantToRegistry(inputWaveFormat.Channels, outputWaveFormat.Channels);
            }
            return RendererError.NoError;
        }

        public void setWasApiMode(AudioClientShareMode mode) {
            // Uses the WasApiMode setter, which does nothing while no output object exists.
            WasApiMode = mode;
        }

        //*********** End IMultiChannelAudioRenderer interface implementation ********//
    }
}
