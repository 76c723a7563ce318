/*
 * Wraps NAudio's WASAPI and ASIO players behind IWavePlayer and sends each call to whichever
 * player matches the selected device's type. The constructor lists the output endpoints into
 * deviceList. A SelectDriverBy* method then releases any open player, sets currentDevice and calls
 * getCapabilities, which fills sampleRatesSupported and driverOutputChannelCount. InitInternal
 * checks the source sample rate against that list and builds the matching player; Play, Stop,
 * Pause and most properties then read whichever player exists. Both players live in static fields,
 * so every instance shares them; DisposeDevices releases them under a static lock, and the
 * finalizer's live-instance count decides when to release them. AudioOutputDevice describes one
 * endpoint, and EnumExtender.ToText turns an enum value into the label used in DeviceNameType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using NAudio.Wave;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave.Asio;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace MultichannelAsioRenderer
{
    /// <summary>
    /// COM-visible renderer front end. It holds one selected device and, once initialized, one
    /// shared NAudio player of that device's kind.
    /// </summary>
    [
 ComVisible(true),
 Guid("D3115F01-50A2-400C-BA61-71D544FD4986"),
 ClassInterface(ClassInterfaceType.None)
]
    public class AudioOutput : IWavePlayer
    {
        #region Fields

        /// <summary>
        /// Both players are static, so DisposeDevices or Init on any instance replaces or releases
        /// the player another instance may be driving.
        /// </summary>
        private static WasapiOut wasApiOut = null;
        private static AsioOut asioOut = null;

        /// <summary>
        /// Exclusive mode makes getWasapiSampleRates probe each candidate rate. Shared mode reports
        /// only the engine mix rate.
        /// </summary>
        private AudioClientShareMode wasApiMode = AudioClientShareMode.Exclusive;
        /// <summary>
        /// Milliseconds. The value goes to the WasapiOut constructor, and DisposeDevices sleeps
        /// twice this long (100 ms by default) between checks while waiting for playback to stop.
        /// </summary>
        private int wasApiLatency = 50;

        /// <summary>
        /// Built once by getDriverNames. It is never rebuilt afterwards, because getDriverNames
        /// returns at once when the list is non-null.
        /// </summary>
        private List<AudioOutputDevice> deviceList;
        private AudioOutputDevice currentDevice;

        /// <summary>
        /// Candidate rates in ascending order. For ASIO this same List instance becomes
        /// sampleRatesSupported, because getAsioSampleRates hands it back unprobed.
        /// </summary>
        private List<int> sampleRates = new List<int>()
        {
            8000, 11025, 22050, 24000, 32000, 44100, 48000, 96000, 192000
        };
        /// <summary>
        /// Stays empty until getCapabilities runs for a selected device. While it is empty,
        /// IsSampleRateSupported is false and InitInternal refuses every source.
        /// </summary>
        private List<int> sampleRatesSupported = new List<int>();

        /// <summary>
        /// Set only after a successful init and cleared by DisposeDevices. While it is null,
        /// DriverLatency returns 0 and OutputWaveFormat returns null.
        /// </summary>
        private IWaveProvider provider;
        private bool isInitialized = false;
        /// <summary>
        /// The SelectDriverBy* methods treat a count of at least 1 as success. getCapabilities
        /// resets it to 0 before probing, so a failed probe reads as an initialization error.
        /// </summary>
        private int driverOutputChannelCount = 0;

        /// <summary>
        /// Holds the message from the last init attempt or the last failed index lookup.
        /// </summary>
        private string lastError = "";
        /// <summary>
        /// Chooses which endpoint kinds getDriverNames lists: WASAPI, ASIO or All.
        /// </summary>
        private AudioOutputDeviceType selectDevices = AudioOutputDeviceType.AsioDevice;

        [DllImport("ole32.dll")] 
        static extern int CoInitialize(IntPtr pvReserved); 
        #endregion
        #region Events

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        #endregion
        #region Properties

        public bool IsInitialized
        {
            get { return isInitialized; }
        }
        /// <summary>
        /// Clears only the flag and leaves any player open. A later Init still disposes the player
        /// first.
        /// </summary>
        public void ResetInitialized()
        {
            isInitialized = false;
        }

        /// <summary>
        /// When the mode changes, the supported rates and channel count are probed again, because
        /// shared mode offers just the mix rate while exclusive mode probes each rate. The adapter
        /// is then told to resync. Setting the current value does nothing.
        /// </summary>
        public AudioClientShareMode WasApiMode
        {
            get { return wasApiMode; }
            set 
            { 
                if (value != wasApiMode)
                {
                    wasApiMode = value;
                    getCapabilities();

                    AudioAdapter.Instance.Resync("Wasapi mode changed.");
                }
            }
        }

        /// <summary>
        /// For WASAPI this is the player's position time. For ASIO it is the driver's system
        /// timestamp from GetSamplePosition, and the sample position is dropped. Returns 0 when no
        /// matching player exists.
        /// </summary>
        public long DeviceTime
        {
            get
            {
                if (currentDevice == null)
                    return 0;
                if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
                {
                    return wasApiOut.GetPositionTime();
                }
                else if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
                {
                    long samplesPosition;
                    Asio64Bit timeStamp = new Asio64Bit();

                    asioOut.Driver.Driver.GetSamplePosition(out samplesPosition, ref timeStamp);
                    // Joins the two 32-bit halves into one value. For example, hi = 1 and lo = 5
                    // give 4294967296 + 5 = 4294967301.
                    return (long)(timeStamp.hi) << 32 | timeStamp.lo;
                }
                return 0;
            }
        }
        /// <summary>
        /// Forwards the active player's AvgReadTime, or 0 when no device or player is set.
        /// </summary>
        public long PlaybackLatency
        {
            get 
            {
                if (currentDevice == null)
                    return 0;
                if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
                {
                    return wasApiOut.AvgReadTime;
                }
                else if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
                {
                    return asioOut.AvgReadTime;
                }
                return 0;
            }
        }
        /// <summary>
        /// Result is in 100-ns units: buffer size / sample rate gives seconds, × 1000 gives ms, ×
        /// 10000 gives ticks. For example, a buffer of 480 at 48000 Hz gives 0.01 s → 10 ms →
        /// 100000. WASAPI also adds LatencyMs × 10000, so 50 ms adds 500000 for a total of 600000.
        /// ASIO counts only its current buffer size.
        /// </summary>
        public int DriverLatency
        {
            get 
            {
                if (currentDevice == null)
                    return 0;
                if (provider == null)
                    return 0;

                if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
                {
                    // The float cast keeps the fraction. An integer division of a buffer size
                    // smaller than the rate would give 0.
                    return (int)( ( (float)wasApiOut.BufferSize / provider.WaveFormat.SampleRate) * 1000 * 10000 ) + (wasApiOut.LatencyMs * 10000);
                }
                else if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
                {
                    return (int)( ( (float)asioOut.Driver.CurrentBufferSize / provider.WaveFormat.SampleRate) * 1000 * 10000 );
                }
                return 0;
            }
        }
        /// <summary>
        /// Raw buffer size from the active player; for ASIO this is the driver's current buffer
        /// size. Returns 0 before Init.
        /// </summary>
        public int BufferSize
        {
            get
            {
                if (currentDevice == null)
                    return 0;
                if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
                {
                    return wasApiOut.BufferSize;
                }
                else if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
                {
                    return asioOut.Driver.CurrentBufferSize;
                }
                return 0;
            }
        }

        public string LastError { get { return lastError; } }

        /// <summary>
        /// Reading this property starts enumeration if the constructor skipped it during
        /// installation. Later reads return the cached list.
        /// </summary>
        public List<AudioOutputDevice> DeviceList
        {
            get 
            {
                getDriverNames(selectDevices);
                return deviceList;
            }
        }
        public AudioOutputDevice CurrentDevice { get { return currentDevice; } }
        public AudioOutputDeviceType CurrentDeviceType
        {
            get
            {
                if (currentDevice == null)
                    return AudioOutputDeviceType.Undefined;
                return currentDevice.DeviceType;
            }
        }

        public int DriverOutputChannelCount { get { return driverOutputChannelCount; } }

        public List<int> SampleRatesSupported { get { return sampleRatesSupported; } }

        /// <summary>
        /// Builds a 32-bit extensible format at GetBestSampleRate's choice with the driver's
        /// channel count. The rate is 0 when no rates are known yet.
        /// </summary>
        public WaveFormat getOutputWaveFormat(int inputSampleRate)
        {
            return new WaveFormatExtensible(GetBestSampleRate(inputSampleRate), 32, DriverOutputChannelCount);
        }

        public WaveFormat OutputWaveFormat
        {
            get { return provider == null ? null : provider.WaveFormat; }
        }

        public PlaybackState PlaybackState
        {
            get
            {
                if (currentDevice == null)
                    return PlaybackState.Stopped;
                if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
                {
                    return wasApiOut.PlaybackState;
                }
                else if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
                {
                    return asioOut.PlaybackState;
                }
                return PlaybackState.Stopped;
            }
        }

        /// <summary>
        /// ASIO has no player volume here, so the getter reports 1.0 and the setter ignores ASIO
        /// devices.
        /// </summary>
        public float Volume
        {
            get
            {
                if (currentDevice == null)
                    return 0f;
                if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
                {
                    return wasApiOut.Volume;
                }
                else if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
                {
                    return 1.0f;
                }
                return 0f;
            }
            set
            {
                if (currentDevice == null)
                    return;
                if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
                {
                    wasApiOut.Volume = value;
                }
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Counts the instance for the finalizer's shared-player check. Device enumeration is
        /// skipped while AudioAdapter reports installing, and then happens on the first DeviceList
        /// read.
        /// </summary>
        public AudioOutput(AudioOutputDeviceType selectDevices = AudioOutputDeviceType.AsioDevice)
        {
            System.Threading.Interlocked.Increment(ref liveInstances);
            this.selectDevices = selectDevices;
            if (AudioAdapter.IsInstalling == false)
                getDriverNames(selectDevices);
        }
        #endregion

        #region Methods
        public bool IsSampleRateSupported(int sampleRate)
        {
            if (sampleRatesSupported == null)
                return false;
            return sampleRatesSupported.Contains(sampleRate);
        }
        /// <summary>
        /// For WASAPI the engine mix rate wins whatever the source rate is. Otherwise the result is
        /// an exact match, else the largest rate when the source is above all of them, else the
        /// first listed rate that is at least the source. With the ASIO list, 88200 gives 96000 and
        /// 384000 gives 192000. An empty list gives 0, and that check runs before the WASAPI
        /// branch.
        /// </summary>
        public int GetBestSampleRate(int sourceSampleRate)
        {
            if (sampleRatesSupported == null || sampleRatesSupported.Count == 0)
                return 0;

            if (currentDevice != null && currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice)
            {
                WaveFormat waveFormat = getWasApiMixFormat();
                if (waveFormat == null)
                    return 0;
                return waveFormat.SampleRate;
            }

            if (IsSampleRateSupported(sourceSampleRate) == true)
                return sourceSampleRate;

            if (sampleRatesSupported.Max() < sourceSampleRate)
            {
                return sampleRatesSupported.Max();
            }
            // Uses list order, not numeric order. In exclusive WASAPI mode rates are appended in
            // the order they are first found across bit depths, so the list may not be sorted.
            foreach (int sr in sampleRatesSupported)
            {
                if (sr >= sourceSampleRate)
                    return sr;
            }
            return 0;
        }

        /// <summary>
        /// WASAPI endpoints are added before ASIO drivers, so a name lookup that matches both kinds
        /// finds the WASAPI entry first.
        /// </summary>
        private void getDriverNames(AudioOutputDeviceType selectDevices = AudioOutputDeviceType.AsioDevice)
        {
            if (deviceList != null)
                return;

            deviceList = new List<AudioOutputDevice>();

            if (selectDevices == AudioOutputDeviceType.All || selectDevices == AudioOutputDeviceType.WasApiDevice)
            {
                MMDeviceEnumerator DevEnum = new MMDeviceEnumerator();
                // Only active render endpoints are requested. Each entry keeps its MMDevice and
                // endpoint ID, and newWasapiOut uses that ID later.
                MMDeviceCollection DeviceCollection = DevEnum.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

                foreach (MMDevice device in DeviceCollection)
                {
                    if (device.State != DeviceState.NotPresent)
                    {
                        deviceList.Add(new AudioOutputDevice(device.FriendlyName, AudioOutputDeviceType.WasApiDevice, device, device.ID));
                    }
                }
                DevEnum.Dispose();
            }
            
            if (selectDevices == AudioOutputDeviceType.All || selectDevices == AudioOutputDeviceType.AsioDevice)
            {
                // ASIO entries carry just the driver name. Their MMAudioDevice is null and their
                // ID stays empty.
                if (AsioOut.isSupported())
                {
                    AsioOut.GetDriverNames().ToList().ForEach(o =>
                    {
                        deviceList.Add(new AudioOutputDevice(o, AudioOutputDeviceType.AsioDevice));
                    });
                }
            }
        }

        /// <summary>
        /// Tries the bare name first, then the name with its type suffix, both ignoring case. Only
        /// deviceList is searched; no device is opened.
        /// </summary>
        public bool DriverExists(string deviceName)
        {
            var device = deviceList.Find(d => d.DeviceName.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase));

            if (device == null)
            {
                device = deviceList.Find(d => d.DeviceNameType.Equals(deviceName, StringComparison.InvariantCultureIgnoreCase));
            }
            return (device != null);
        }

        /// <summary>
        /// Find compares references, so dev must be an entry taken from this instance's DeviceList.
        /// The players are released before the result is known, so a miss leaves no player open and
        /// no device selected.
        /// </summary>
        public RendererError SelectDriverByObject(AudioOutputDevice dev)
        {
            var device = deviceList.Find(d => d == dev);
            if (device == null)
            {
                DisposeDevices();
                currentDevice = null;
                return RendererError.DeviceNotFound;
            }
            DisposeDevices();
            currentDevice = dev;
            getCapabilities();
            if (driverOutputChannelCount >= 1)
                return RendererError.NoError;
            return RendererError.DeviceInitializationError;
        }

        /// <summary>
        /// The first entry with this name wins. Pass DeviceNameType to SelectDriverByDeviceNameType
        /// when a WASAPI endpoint and an ASIO driver share a name.
        /// </summary>
        public RendererError SelectDriverByDeviceName(string deviceName)
        {
            var device = deviceList.Find(d => d.DeviceName.Equals(deviceName, StringComparison.OrdinalIgnoreCase));
            if (device == null)
            {
                DisposeDevices();
                currentDevice = null;
                return RendererError.DeviceNotFound;
            }
            DisposeDevices();
            currentDevice = device;
            getCapabilities();
            if (driverOutputChannelCount >= 1)
                return RendererError.NoError;

            return RendererError.DeviceInitializationError;        
        }

        public RendererError SelectDriverByDeviceNameType(string deviceNameType)
        {
            var device = deviceList.Find(d => d.DeviceNameType.Equals(deviceNameType, StringComparison.OrdinalIgnoreCase));
            if (device == null)
            {
                DisposeDevices();
                currentDevice = null;
                return RendererError.DeviceNotFound;
            }
            DisposeDevices();
            currentDevice = device;
            getCapabilities();
            if (driverOutputChannelCount >= 1)
                return RendererError.NoError;

            return RendererError.DeviceInitializationError;        
        }

        public RendererError SelectDriverByIndex(int index)
        {
            AudioOutputDevice device = null;
            // ElementAt throws for a negative or too-large index. The catch leaves device null,
            // which becomes DeviceNotFound.
            try
            {
                device = deviceList.ElementAt(index);
            }
            catch (Exception)
            {

            }

            if (device == null)
            {
                lastError = "Device index not found!";
                DisposeDevices();
                currentDevice = null;
                return RendererError.DeviceNotFound;
            }
            DisposeDevices();

            currentDevice = device;
            getCapabilities();
            if (driverOutputChannelCount >= 1)
                return RendererError.NoError;

            return RendererError.DeviceInitializationError;        
        }

        /// <summary>
        /// provider is cleared at the start, so a failure leaves OutputWaveFormat null.
        /// newWasapiOut returns null on failure, and the following Init call then throws, which the
        /// catch turns into DeviceInitializationError.
        /// </summary>
        private RendererError InitWasApiDevice(IWaveProvider provider)
        {
            this.provider = null;
            if (currentDevice == null || currentDevice.DeviceType != AudioOutputDeviceType.WasApiDevice)
            {
                return RendererError.DeviceInitializationError;
            }

            try
            {                
                DisposeDevices();

                wasApiOut = newWasapiOut(currentDevice, this.wasApiMode, wasApiLatency);

                wasApiOut.Init(provider);
                
            }
            catch (Exception e)
            {
                wasApiOut?.Dispose();
                wasApiOut = null;
                AudioAdapter.Instance._LOGSRV.SendString("InitWasApiDevice: " + e.Message);
                lastError = "Driver " + currentDevice.DeviceNameType + " initialization error!";
                return RendererError.DeviceInitializationError;
            }
            lastError = "Driver " + currentDevice.DeviceNameType + " initialized successfully " + provider.WaveFormat + ".";
            AudioAdapter.Instance._LOGSRV.SendString(lastError);
            AudioAdapter.Instance._LOGSRV.SendString("WASAPI Buffersize: " + wasApiOut.BufferSize);

            // The provider and the initialized flag are recorded only after the player has
            // accepted the provider.
            this.provider = provider;
            isInitialized = true;
            return RendererError.NoError;
        }

        /// <summary>
        /// Reads the audio engine's device-format property blob and lays it out as a
        /// WaveFormatExtensible. Returns null for non-WASAPI devices or when the property yields no
        /// bytes. Several probes fall back on this when querying the audio client throws.
        /// </summary>
        public WaveFormat GetCurrentWaveFormat()
        {
            if (currentDevice != null && currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice)
            {
                WaveFormatExtensible waveFormat = null;
                var device = (byte[])currentDevice.MMAudioDevice.Properties[PropertyKeys.PKEY_AudioEngine_DeviceFormat].Value;
                
                if (device != null)
                {
                    // Pinning keeps the array at a fixed address while PtrToStructure copies from
                    // it; the finally block releases the pin even if marshalling throws.
                    GCHandle pinnedPacket = GCHandle.Alloc(device, GCHandleType.Pinned);
                    try
                    {
                        waveFormat = (WaveFormatExtensible)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(),
                          typeof(WaveFormatExtensible));
                    }
                    finally
                    {
                        pinnedPacket.Free();
                    }
                    return waveFormat;
                }
                return waveFormat;
            }
            return null;
        }
        /// <summary>
        /// Wraps a newly created audio session and registers an EventCallbacks instance as its
        /// event client.
        /// </summary>
        private void OnSessionCreated(object sender, IAudioSessionControl newSession)
        {            
            AudioSessionControl session = new AudioSessionControl(newSession);
            EventCallbacks ec = new EventCallbacks();
            AudioSessionEventsCallback dc = new AudioSessionEventsCallback(ec);

            session.RegisterEventClient(ec);
        }
        /// <summary>
        /// InitRecordAndPlayback is given 0 recording channels, so the driver plays only. The ASIO
        /// player is built through newAsioOut like every other AsioOut here.
        /// </summary>
        private RendererError InitAsioDevice(IWaveProvider provider)
        {
            if (currentDevice == null || currentDevice.DeviceType != AudioOutputDeviceType.AsioDevice)
            {
                return RendererError.DeviceInitializationError;
            }

            try
            {                
                DisposeDevices();

                asioOut = newAsioOut(currentDevice.DeviceName);
                asioOut.InitRecordAndPlayback(provider, 0, -1);
            }
            catch (Exception e)
            {
                if (asioOut != null)
                    asioOut.Dispose();
                asioOut = null;
                AudioAdapter.Instance._LOGSRV.SendString("InitAsioDevice: " + e.Message);
                lastError = "Driver " + currentDevice.DeviceNameType + " initialization error!";
                return RendererError.DeviceInitializationError;
            }
            lastError = "Driver " + currentDevice.DeviceNameType + " initialized successfully " + provider.WaveFormat + ".";
            AudioAdapter.Instance._LOGSRV.SendString(lastError);
            AudioAdapter.Instance._LOGSRV.SendString("ASIO Buffersize: " + asioOut.Driver.CurrentBufferSize);
            this.provider = provider;
            isInitialized = true;

            return RendererError.NoError;
        }

        /// <summary>
        /// The static lock serializes teardown across instances sharing the static players.
        /// HandleProcessCorruptedStateExceptions lets the empty catch also receive corrupted-state
        /// exceptions, such as access violations, from the ASIO driver's Stop or Dispose on .NET
        /// Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void DisposeDevices()
        {
            lock (lockObject)
            {
                provider = null;
                if (asioOut != null)
                {
                    try
                    {
                        asioOut.Stop();
                        asioOut.Dispose();
                        asioOut = null;
                    }
                    catch (Exception)
                    {

                    }
                }
                if (wasApiOut != null)
                {
                    wasApiOut.Stop();
                    // This polls the PlaybackState property, which looks at currentDevice. The
                    // Select methods call this method before changing currentDevice, so the old
                    // device's state is what gets read. When currentDevice is null the property
                    // reports Stopped and the loop ends at once.
                    while (PlaybackState != PlaybackState.Stopped)
                    {
                        Thread.Sleep(wasApiLatency * 2);
                    }
                    wasApiOut.Dispose();
                    wasApiOut = null;
                }
                isInitialized = false;
            }
        }

        /// <summary>
        /// In shared mode the mix format's depth is the only choice. In exclusive mode each of 8,
        /// 16, 24 and 32 bits is tried at wf's rate and channel count, and the largest accepted
        /// depth is returned, or 0 if none is accepted. If querying throws, the depth falls back to
        /// the engine device format.
        /// </summary>
        public int getBitnessFor(AudioOutputDevice dev, WaveFormat wf)
        {
            try
            {
                int[] bits = new int[] { 8, 16, 24, 32 };
                if (WasApiMode == AudioClientShareMode.Shared)
                {
                    return dev.MMAudioDevice.AudioClient.MixFormat.BitsPerSample;
                }
                int max = 0;
                foreach (int bit in bits)
                {
                    WaveFormatExtensible wfe = new WaveFormatExtensible(wf.SampleRate, bit, wf.Channels);
              
                    if (dev.MMAudioDevice.AudioClient.IsFormatSupported(AudioClientShareMode.Exclusive, wfe))
                        if (wfe.BitsPerSample > max)
                            max = wfe.BitsPerSample;

                }// foreach
                return max;
            }
            catch (Exception)
            {
                return this.GetCurrentWaveFormat().BitsPerSample;
            }
        }

        /// <summary>
        /// Exclusive mode makes 4 depths × 9 rates = 36 format checks at the mix format's channel
        /// count, adding each rate once. If nothing is accepted, or a query throws, the engine
        /// device format's rate is the single entry.
        /// </summary>
        private List<int> getWasapiSampleRates(AudioOutputDevice dev)
        {
            List<int> sampleratesList = new List<int>();
            try
            {
                int[] bits = new int[] { 8, 16, 24, 32 };
                if (WasApiMode == AudioClientShareMode.Shared)
                {
                    sampleratesList.Add(dev.MMAudioDevice.AudioClient.MixFormat.SampleRate);
                    return sampleratesList;
                }
                WaveFormat mixFormat = dev.MMAudioDevice.AudioClient.MixFormat;

                foreach (int bit in bits)
                {
                    foreach (int sampleRate in sampleRates)
                    {
                        WaveFormatExtensible wfe = new WaveFormatExtensible(sampleRate, bit, mixFormat.Channels);

                        if (dev.MMAudioDevice.AudioClient.IsFormatSupported(AudioClientShareMode.Exclusive, wfe) == true)
                        {
                            var srFound = sampleratesList.Exists(sr => sr == sampleRate);
                            if (srFound == false)
                                sampleratesList.Add(sampleRate);
                        }
                    }// foreach
                }// foreach
                if (sampleratesList.Count == 0)
                {
                    WaveFormat wf = GetCurrentWaveFormat();
                    sampleratesList.Add(wf.SampleRate);
                }

                return sampleratesList;
            }
            catch (Exception)
            {
                WaveFormat wf = GetCurrentWaveFormat();
                sampleratesList.Add(wf.SampleRate);
                return sampleratesList;
            }
        }
        /// <summary>
        /// The driver is not probed here; the candidate list is returned as is.
        /// </summary>
        private List<int> getAsioSampleRates(AudioOutputDevice dev)
        {
            return sampleRates;
        }

        /// <summary>
        /// An ASIO device has no MMAudioDevice, so the access throws and the fallback returns null,
        /// because GetCurrentWaveFormat handles only WASAPI.
        /// </summary>
        public WaveFormat getWasApiMixFormat()
        {
            try
            {
                if (currentDevice == null)
                    return null;
                return currentDevice.MMAudioDevice.AudioClient.MixFormat;
            }
            catch (Exception)
            {
                return GetCurrentWaveFormat();
            }
        }
        /// <summary>
        /// The channel count comes from currentDevice's mix format, with the engine device format
        /// as the fallback.
        /// </summary>
        private int getWasapiOutputChannels(AudioOutputDevice dev, int sampleRate)
        {
            try
            {
                if (dev == null)
                    return 0;

                return currentDevice.MMAudioDevice.AudioClient.MixFormat.Channels;
            }
            catch (Exception)
            {
                return this.GetCurrentWaveFormat().Channels;
            }
        }
        /// <summary>
        /// Opens a temporary driver through newAsioOut, reads its output channel count and disposes
        /// it. A null driver or an exception gives 0, which the Select methods report as
        /// DeviceInitializationError.
        /// </summary>
        private int getAsioOutputChannels(AudioOutputDevice dev)
        {
            int channelsCount = 0;
            try
            {
                var driver = newAsioOut(dev.DeviceName);
                if (driver == null)
                    return 0;
                    
                channelsCount = driver.DriverOutputChannelCount;
                
                driver.Dispose();
            }
            catch (Exception e)
            {
                AudioAdapter.Instance._LOGSRV.SendString("getAsioOutputChannels: " + e.Message);
                channelsCount = 0;
            }

            return channelsCount;
        }

        /// <summary>
        /// The channel count is reset before probing and exceptions are swallowed, so any failure
        /// shows up only as a count of 0. For ASIO the channel probe runs only when the rate list
        /// is non-empty, which it is for the built-in list.
        /// </summary>
        public void getCapabilities()
        {
            this.driverOutputChannelCount = 0;           
            try
            {
                if (currentDevice == null)
                    return;
                
                if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice)
                {
                    this.sampleRatesSupported = getWasapiSampleRates(currentDevice);
                    if (this.sampleRatesSupported.Count > 0)
                    {
                        driverOutputChannelCount = getWasapiOutputChannels(currentDevice, this.sampleRatesSupported[0]);
                    }
                }
                else if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice)
                {
                    this.sampleRatesSupported = getAsioSampleRates(currentDevice);
                    if (this.sampleRatesSupported.Count > 0)
                        driverOutputChannelCount = getAsioOutputChannels(currentDevice);
                }
            }
            catch (Exception)
            {
            }

            return;
        
        }

        /// <summary>
        /// Acts only on a player matching the selected device's type; before Init there is no
        /// player and nothing happens.
        /// </summary>
        public void ClearBuffer()
        {
            if (currentDevice == null)
                return;
            if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
            {
                wasApiOut.ClearBuffer();
            }
            if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
            {
                asioOut.ClearBuffer();
            }
        }
        public void Play()
        {
            if (currentDevice == null)
                return;
            
            if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
            {
                wasApiOut.Play();
            }
            if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
            {
                asioOut.Play();
            }
        }
        public void Stop()
        {
            if (currentDevice == null)
                return;
            
            if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
            {
                wasApiOut.Stop();
            }
            // Stop on the ASIO player is skipped when it has no Driver.
            if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null && asioOut.Driver != null)
            {
                asioOut.Stop();
            }
        }
        public void Pause()
        {
            if (currentDevice == null)
                return;
            if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice && wasApiOut != null)
            {
                wasApiOut.Pause();
            }
            if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice && asioOut != null)
            {
                asioOut.Pause();
            }
        }

        /// <summary>
        /// The RendererError from InitInternal is dropped here to fit IWavePlayer; callers that
        /// need the outcome call InitInternal directly.
        /// </summary>
        public void Init(IWaveProvider waveProvider)
        {
            InitInternal(waveProvider);
            return;            
        }
        /// <summary>
        /// The steps run in this order: device check, rate check, release, then build. A rejected
        /// rate still releases the current player. For example, in shared mode with a 48000 Hz mix
        /// rate, a 44100 Hz provider returns SampleRateNotSupported and leaves no player open.
        /// </summary>
        public RendererError InitInternal(IWaveProvider waveProvider)
        {
            if (currentDevice == null)
            {
                return RendererError.DeviceNotFound;
            }

            if (IsSampleRateSupported(waveProvider.WaveFormat.SampleRate) == false)
            {
                DisposeDevices();
                return RendererError.SampleRateNotSupported;
            }
            if (currentDevice.DeviceType == AudioOutputDeviceType.AsioDevice)
            {
                DisposeDevices();
                return InitAsioDevice(waveProvider);
            }
            else if (currentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice)
            {
                DisposeDevices();
                return InitWasApiDevice(waveProvider);
            }
            else
            {
                return RendererError.DeviceNotFound;
            }             
        }
        /// <summary>
        /// Releases the static players, which other instances also share.
        /// </summary>
        public void Dispose()
        {
            DisposeDevices();
        }

        /// <summary>
        /// Looks the endpoint up again by its stored ID and opens it with event-driven sync at the
        /// given share mode and latency. Any failure is logged and gives null.
        /// </summary>
        private WasapiOut newWasapiOut(AudioOutputDevice device, AudioClientShareMode shareMode, int latency)
        {
            WasapiOut wasApi = null;
            try
            {
                MMDeviceEnumerator DevEnum = new MMDeviceEnumerator();
                bool useEventSync = true;
                wasApi = new WasapiOut(DevEnum.GetDevice(device.ID), shareMode, useEventSync, latency);
            }
            catch (Exception e)
            {
                AudioAdapter.Instance._LOGSRV.SendString("newWasApi: " + e.Message);
                wasApi = null;
            }
            if (wasApi == null)
            {
                return null;
            }
            return wasApi;
        }
        /// <summary>
        /// The AsioOut constructor runs inside the delegate handed to STAExecuter, and Start's
        /// result is returned. A constructor exception gives null.
        /// </summary>
        private AsioOut newAsioOut(string driverName)
        {
            #region STAMethod
            /// <summary>
            /// Reconoce un curioso bucle.
            /// Funciona solo si es el primero lo que se pone en marcha despuÃ©s de arrancar el
            /// programa. Si hay varias instancias y se lanza el segundo AsioDriver no vuelve
            /// 
            /// Si no se hace esto, hay varias instancias y la segunda nunca logra poner en marcha
            /// el AsioOut por que da fatal error de invalid parameter
            /// </summary>
            #endregion
            return new STAExecuter<AsioOut>(delegate()
            {
                AsioOut asioOut = null;
                try
                {
                    asioOut = new AsioOut(driverName);
                }
                catch (Exception)
                {
                    asioOut = null;
                }
                return asioOut;
            })
                    .Start();
        }

        /// <summary>
        /// ASIO uses the live player when there is one, or else opens a temporary driver only to
        /// show its panel and then disposes it. WASAPI launches the Windows Sound control panel.
        /// With no device selected, the result is DeviceNotFound.
        /// </summary>
        public RendererError OpenDeviceControlPanel()
        {
            if (CurrentDeviceType == AudioOutputDeviceType.AsioDevice)
            {
                if (asioOut == null)
                {
                    AsioOut tempAsioOut = newAsioOut(CurrentDevice.DeviceName);
                    if (tempAsioOut == null)
                        return RendererError.DriverError;
                    tempAsioOut.ShowControlPanel();
                    tempAsioOut.Dispose();
                    tempAsioOut = null;
                }
                else
                {
                    asioOut.ShowControlPanel();
                }
                return RendererError.NoError;
            }
            else if (CurrentDeviceType == AudioOutputDeviceType.WasApiDevice)
            {
                Process.Start("mmsys.cpl");
                return RendererError.NoError;
            }
            return RendererError.DeviceNotFound;
        }
        #endregion

        #region Destructor
        ~AudioOutput()
        {
            // The finalizer stops playback and releases the shared players. Because they are
            // static, only the last instance does so, and no other live instance loses them.
            if (System.Threading.Interlocked.Decrement(ref liveInstances) > 0)
                return;
            Stop();

            // DisposeDevices takes the static lock, so this teardown waits for any other
            // instance's teardown to finish.
            DisposeDevices();
        }
        #endregion

        /// <summary>
        /// Static to match the static players; only DisposeDevices takes it.
        /// </summary>
        static object lockObject = new object();

        /// <summary>
        /// Raised in the constructor and lowered only in the finalizer. Dispose does not change it.
        /// </summary>
        static int liveInstances = 0;
    }

    /// <summary>
    /// Describes one listed endpoint. WASAPI entries keep their MMDevice and endpoint ID; ASIO
    /// entries have only a name and a type, with MMAudioDevice null and ID empty.
    /// </summary>
    [
 ComVisible(true),
 Guid("A690492D-791E-498F-875B-530C8A35B051"),
 ClassInterface(ClassInterfaceType.None)
]
    public class AudioOutputDevice : IAudioOutputDevice
    {
        string deviceName = "";
        private AudioOutputDeviceType deviceType;
        private string id = "";

        private MMDevice mmDevice;
        public AudioOutputDeviceType DeviceType { get { return deviceType; } }
        public string ID { get { return id; } }
        public string DeviceName { get { return deviceName; } }
        /// <summary>
        /// Appends the type's ToText label in brackets to the name. For a device named Speakers
        /// this gives "Speakers [" + label + "]", which keeps same-named WASAPI and ASIO entries
        /// apart.
        /// </summary>
        public string DeviceNameType
        {
            get
            {
                return deviceName + " [" + deviceType.ToText() + "]";
            }
        }
        public MMDevice MMAudioDevice { get { return mmDevice; } }

        public AudioOutputDevice(string name, AudioOutputDeviceType type)
        {
            deviceName = name;
            this.deviceType = type;
        }
        public AudioOutputDevice(string name, AudioOutputDeviceType type, MMDevice mmDevice, string id)
        {
            deviceName = name;
            this.deviceType = type;
            this.mmDevice = mmDevice;
            this.id = id;
        }
        public override string ToString()
        {
            return deviceName;
        }
    }
    /// <summary>
    /// Attaches a display label to an enum member; EnumExtender.ToText reads it.
    /// </summary>
    public class TextAttribute : Attribute
    {
        public string Text;

        public TextAttribute(string text)
        {
            this.Text = text;
        }
    }
    public static class EnumExtender
    {
        /// <summary>
        /// Looks up the member named by the value and returns its first TextAttribute's text. If
        /// there is no such attribute, or the value names no single member (for example a combined
        /// flags value), it returns the plain ToString name. A null value gives an empty string.
        /// </summary>
        public static string ToText(this Enum enumeration)
        {
            if (enumeration == null) return "";

            var type = enumeration.GetType();
            var memberInfo = type.GetMember(enumeration.ToString());

            if (memberInfo != null && memberInfo.Length > 0)
            {
                var attribs = memberInfo[0].GetCustomAttributes(typeof(TextAttribute), false);

                if (attribs != null && attribs.Length > 0)
                {
                    return ((TextAttribute)attribs[0]).Text;
                }
            }
            return enumeration.ToString();
        }
    }
}
