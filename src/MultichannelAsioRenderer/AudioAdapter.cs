 /*
  * Keeps one shared output stage that every renderer instance in the process feeds. Renderers
  * register themselves, their sample providers are gathered into one output provider, and that
  * provider is handed to an AudioOutput device that plays it. SelectDriver is the central path:
  * changing the driver name, buffer size, WASAPI mode or desired rate stops and disposes the
  * device, picks an IEEE float format and restarts through StartStreaming, which rebuilds the
  * output provider before init and play. The static syncRoot lock guards the renderer list and
  * driver switches, and settings are loaded from the registry when the singleton is created and
  * saved on change.
  */
 using System;
 using System.Collections.Concurrent;
 using System.Collections.Generic;
 using System.Diagnostics;
 using System.Linq;
 using System.Runtime.InteropServices;
 using System.Text;
 using System.Threading;
 using DirectShow;
 using LicenseFunctions;
 using Logging;
 using MultichannelAsioRenderer.GUI;
 using NAudio.CoreAudioApi;
 using NAudio.Wave;
 using ole32;
 using static Sonic.COMHelper;

namespace MultichannelAsioRenderer
{
    
    
    // This class is an singleton
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.Guid("EBAAEED0-C56D-4ECE-A85A-9CB0DFBBE274")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IAudioAdapterEvents))]
    [System.Runtime.InteropServices.ProgId("AudioAdapter")]
    public sealed class AudioAdapter : IAudioAdapter
    {
        #region Dll Imports

        /// <summary>
        /// With PreserveSig false, a failing HRESULT from the native call is raised as an
        /// exception, and the marshalled return value is the created interface object rather than
        /// an error code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        static extern object CoCreateInstance([System.Runtime.InteropServices.In][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] Guid rclsid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pUnkOuter,
            CLSCTX dwClsContext, [System.Runtime.InteropServices.In][System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// Supplies the bind context that IMoniker.GetDisplayName needs when GetApiInstance reads
        /// the names of running objects.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        static extern void CreateBindCtx(int reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx ppbc);

        /// <summary>
        /// PreserveSig stays at its default here, so the HRESULT comes back as the int result, and
        /// GetApiInstance treats only 0 as success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        static extern int GetRunningObjectTable(int reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable prot);

        #endregion

        #region Static Members

        /// <summary>
        /// Backing field for the double-checked Instance getter; volatile so a thread reading it
        /// outside the lock sees a fully published reference.
        /// </summary>
        private static volatile IAudioAdapter instance = null;
        /// <summary>
        /// One process-wide lock shared by every instance member that touches the renderer list or
        /// switches drivers; Monitor locks are re-entrant, so nested locks on it in the same thread
        /// do not deadlock.
        /// </summary>
        public static object syncRoot = new object();
        public static bool IsInstalling { get; set; } = false;
        /// <summary>
        /// Static so the log server survives across instances; the constructor creates it only
        /// while it is still null.
        /// </summary>
        static Logging.LoggingWebServerBase _logsrv = null;
        static LicenseFunctions.LicenseManager licenseManager = new LicenseFunctions.LicenseManager();

        #endregion

        #region Properties

        /// <summary>
        /// Returns a fresh array copy of the device list, or null before the AudioOutput exists;
        /// LoadFromRegistry treats null and empty alike.
        /// </summary>
        public AudioOutputDevice[] DriverList
        {
            get
            {
                if (audioOut != null)
                {
                    return (audioOut.DeviceList.ToArray());
                }

                return (null);
            }
        }

        public Logging.LoggingWebServerBase _LOGSRV
        {
            get { return _logsrv; }
        }

        public LicenseFunctions.LicenseManager _LICENSEMANAGER
        {
            get { return licenseManager; }
        }

        public object SyncRoot
        {
            get
            {
                return syncRoot;
            }
        }

        /// <summary>
        /// Returns zero whenever the device, the output format or a driver switch in progress makes
        /// the driver latency unusable.
        /// </summary>
        public long SoundCardLatency
        {
            get
            {
                if (audioOut == null) return (0);

                if (OutputWaveFormat == null) return (0);

                // When selecting driver after change of rate, the latency must be zero, 
                // as at this point the rate is old and the selecting of the driver new. This sometimes crashes
                if (IsSelectingDriver) return (0);

                return (audioOut.DriverLatency);
            }
        }

        /// <summary>
        /// Returns 0 when no device object exists; otherwise it passes the device's own time
        /// through unchanged.
        /// </summary>
        public long DeviceTime
        {
            get
            {
                if (audioOut == null) return (0);

                return (audioOut.DeviceTime);

            }
        }

        public long PlaybackLatency
        {
            get
            {
                if (audioOut == null) return (0);

                return (audioOut.PlaybackLatency);
            }
        }

        public IRendererData OutputRendererData
        {
            get { return outputRendererData; }
        }

        public Utilities.TimerClock Clock
        {
            get { return (clock); }
        }

        /// <summary>
        /// Reads the internal TimerClock created with the instance, not the device clock exposed by
        /// DeviceTime.
        /// </summary>
        public long ClockTime
        {
            get { return (clock.Time); }
        }

        // Time the Renderers are allowed to be faster than the Clock
        public long PREBUFFER { get; } = (int)(1E+7 / 10);

        /// <summary>
        /// Settable by callers only; nothing in this class reads or computes it.
        /// </summary>
        public long AvgReadTime { get; set; }

        public int refCount { get; set; }

        public long ProcessingTime { get; set; }

        public string HintText
        {
            get; set;
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Default total audio buffer length in milliseconds; BufferSizeMs reselects the driver
        /// when it changes and Latency scales it by utilization.
        /// </summary>
        int bufferSizeMs = 5000;
        /// <summary>
        /// Upper gain limit persisted with the other output options; 1.0f is used when the registry
        /// holds no value.
        /// </summary>
        float maxGainValue = 1.0f;

        Utilities.TimerClock clock = new Utilities.TimerClock();

        #endregion

        #region Constructors

        /// <summary>
        /// Audio memory singleton
        /// </summary>
        public AudioAdapter()
        {
            // Runs before anything reads settings, so a changed assembly version wipes stale keys
            // before LoadFromRegistry reads them.
            CheckRegistry();

            // The log server is static and shared, so a second construction keeps the existing
            // one.
            if(_LOGSRV == null)
            {
                // Release builds get the base log server; debug builds get the web-serving variant
                // with an HTTP prefix.
                if (!Utilities.UtilityFunctions.IsDebug())
                {
                    _logsrv = new LoggingWebServerBase();
                }
                else
                {
                    _logsrv = new Logging.LoggingWebServer(null, new string[] { "http://+:8089/" });
                }
            }

            // The output RendererData starts without inputs; its DSP provider is created later by
            // UpdateOutputRenderer once an output format exists.
            outputRendererData = RendererData.Create(null);
            renderers = new List<IRendererData>();
            // The device object always starts as an ASIO device type; SelectDriverByDeviceNameType
            // later switches it to whatever type the stored driver name names.
            audioOut = new AudioOutput(AudioOutputDeviceType.AsioDevice);
        }

        #endregion

        #region Methods

        #region Control

        /// <summary>
        /// Asks each registered renderer to realign to its stream time; the reason string only
        /// feeds the debug trace.
        /// </summary>
        public void Resync(string reason)
        {
            lock (syncRoot)
            {
                try
                {
                    // Trace written before the loop and completed with "ok" after it, so a failing
                    // resync shows as an unfinished line followed by the error output.
                    Debug.Write("Resync:" + reason + " ");

                    // Get bufferjuggler from/to
                    foreach (IRendererData r in Renderers)
                    {
                        // Resync is skipped while no output DSP provider exists, because renderers
                        // have nothing to align to before UpdateOutputRenderer has built it.
                        if (Instance.OutputRendererData != null && Instance.OutputRendererData.DSPProvider != null)
                        {
                            r.Renderer.ResyncToStreamTime();
                        }
                    }
                    Debug.WriteLine("ok");
                }
                catch (Exception e)
                {
                    // Errors are only written to the debug output; Resync never throws to its
                    // caller.
                    Debug.WriteLine("**********  RESYNC ERROR REASON GIVEN BY USER: " + reason, e.ToString());
                }
            }
        }

        public void ClearBuffer()
        {
            // Clears only the device-side buffer; renderer buffers are untouched.
            if (audioOut != null) audioOut.ClearBuffer();
        }

        public float MasterVolume
        {
            get { return (outputRendererData.Volumes.MasterVolume); }
            set { outputRendererData.Volumes.setMasterVolume(value, false); }
        }

        public int AudioDelay { get; set; } = 0;

        /// <summary>
        /// Converts PREBUFFER into samples per channel at the output rate, e.g. 1,000,000 * 48000 /
        /// 1E+7 = 4800; outputWaveFormat must already be set, since it is read without a null
        /// check.
        /// </summary>
        public long PreBufferBytes
        {
            get { return (long)((double)PREBUFFER * outputWaveFormat.SampleRate / 1E+7); }
        }

        //
        // Returns the average time, the renderers needed to pull from their inputs
        // This can be used to compensate moving audio, when a dsp plug-in is applied afterwards, as there is a lag during the audio being sampled or played (as its in the past when output happens)
        // than being sampled.
        // Example: An algorithm is synthesising audio (by physical modeling) in front of the listener. If we define the Nose being <0;0;0> and the  rendering position to
        // be <0;0;10> (meaning rendering <x;y,z> absolute to <0;0;0>), then the Nose position must be calculated backwards, being this <0;0; 10-(PlaybackLatency + ReadTime) >
        // with ReadTime being this effect. The effect may be even higher if buffer underruns had to be interpolated by the renderer (Which is not implemented for now).
        //
        public long ReadTime
        {
            get
            {
                // Without an output provider there is no measured read time, so 0 is returned.
                if (outputRendererData != null && outputRendererData.DSPProvider != null)
                {
                    return (outputRendererData.DSPProvider.ReadTime);
                }
                return (0);
            }
        }



        /// <summary>
        /// When false, both LoadFromRegistry and SaveToRegistry return at once, so settings live
        /// only in memory.
        /// </summary>
        public bool RegistryPersistence { get; set; } = true;

        public RendererError OpenDeviceControlPanel()
        {
            // Without a device object there is no driver control panel to open, so DeviceNotFound
            // is returned.
            if (audioOut == null)
            {
                return (RendererError.DeviceNotFound);
            }

            return (audioOut.OpenDeviceControlPanel());

        }


        //
        // Sleeps for up to renderer stream time rounded to milliseconds * 2
        // If no renderer is running, real sleep is executed
        // 
        public void Sleep(int milliseconds)
        {
            // The wait is driven by the stream clock of the first renderer found in the Running
            // state; without any such renderer it falls back to an ordinary Thread.Sleep.
            if (renderers != null && renderers.Count > 0)
            {
                IRendererData firstRunningRenderer = null;
                int n = 0;
                do
                {
                    if (renderers[n].Renderer != null && renderers[n].Renderer.State == FilterState.Running)
                    {
                        firstRunningRenderer = renderers[n];
                    }
                    n++;
                } while (n < renderers.Count && firstRunningRenderer == null);

                if (firstRunningRenderer != null)
                {
                    // Stream time is divided by 10000 to get milliseconds, so it counts in 100-ns
                    // units.
                    firstRunningRenderer.Renderer.StreamTime(out long startMs);
                    long currentMs;
                    long elapsedMs = 0;

                    do
                    {
                        firstRunningRenderer.Renderer.StreamTime(out currentMs);
                        Thread.Sleep(1);
                        // The modulo folds big jumps in stream time back into a window of twice
                        // the request: for 10 ms, 12 ms elapsed gives 12 and ends the wait, while
                        // a jump of 25 ms gives 25 % 20 = 5 and keeps waiting.
                        elapsedMs = (long)((currentMs - startMs) / 10000d) % (milliseconds * 2);
                    } while (elapsedMs < milliseconds);
                }
                else
                {
                    Thread.Sleep(milliseconds);
                }
            }
            else
            {
                Thread.Sleep(milliseconds);
            }

        }

        #endregion

        #region Singleton

        // Instance of the object for singleton handling
        public static IAudioAdapter Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock on every access,
                // and the inner test stops two threads that both passed the outer one from
                // creating two instances.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            // The field is assigned before logging and LoadFromRegistry run, so
                            // calls inside them that go through Instance reach this object instead
                            // of starting another creation.
                            instance = new AudioAdapter();
                            string banner = "*********************** Created new SINGLETON **********************";
                            Instance._LOGSRV.SendString(banner);
                            string versionLine = "* This is JALLENIA Multichannel Asio Renderer Version " + AboutForm.VERSION_STRING + " ";
                            // Pads the version line with spaces so that, with the closing star, it
                            // matches the banner width; the padding count must not go negative, so
                            // the version line must stay shorter than the banner.
                            versionLine = versionLine + new string(' ', banner.Length - versionLine.Length - 1) + "*";
                            Instance._LOGSRV.SendString(versionLine);
                            Instance._LOGSRV.SendString(new string('*', banner.Length));
                            // Settings are loaded once per created singleton; this may already
                            // select a driver when a desired sample rate is stored for it.
                            Instance.LoadFromRegistry();
                        }
                    }
                }

                return (instance);
            }
        }

        //
        // Destructor to clear singleton instance
        // 
        ~AudioAdapter()
        {
            // Clears the static reference so the next Instance access creates a fresh singleton.
            instance = null;
            Utilities.UtilityFunctions.RefreshTray();
        }

        #endregion

        #region Device props

        public PlaybackState PlayBackState
        {
            get
            {
                if (audioOut == null)
                {
                    return (PlaybackState.Stopped);
                }

                return (audioOut.PlaybackState);
            }
        }




        /// <summary>
        /// Allows one automatic driver re-init when the device reports a zero buffer; SelectDriver
        /// sets it back to true after a successful switch, so this happens at most once between
        /// successful selections.
        /// </summary>
        bool autoReInit = true;

        public int DeviceBufferSize
        {
            get
            {
                if (audioOut == null)
                {
                    return (0);
                }

                // An uninitialized device reports 0 without starting the re-init below.
                if (!audioOut.IsInitialized)
                {
                    return (0);
                }

                int ret = audioOut.BufferSize;

                // Reading this property can therefore stop, reselect and restart the driver under
                // the same name, with isSelectingDriver marking the switch.
                if (ret == 0 && autoReInit)
                {
                    isSelectingDriver = true;
                    autoReInit = false;

                    //
                    // *** re-initialize driver if buffer 0; this often happens after re-routing in directsound
                    //
                    RendererError error;

                    error = audioOut.SelectDriverByDeviceNameType(driverName);

                    if (error == RendererError.NoError)
                    {
                        // The full SelectDriver runs only when the driver name still resolves; in
                        // both cases UpdateData forwards the result to every renderer.
                        error = SelectDriver();
                        ret = audioOut.BufferSize;
                    }

                    UpdateData(error);
                    isSelectingDriver = false;
                }

                return (ret);
            }
        }

        //
        // Convert DeviceBufferSize to millis
        // This will be the time when a change in a renderer will apply to the output
        //
        public int DeviceBufferSizeMs
        {
            get
            {
                if (DeviceBufferSize == 0) return (0);
                if (OutputWaveFormat == null) return (0);
                // Converts frames to milliseconds and truncates, e.g. 512 frames at 48000 Hz gives
                // 1000/48000 * 512 = 10.67, returned as 10.
                return ((int)(((1000.0f / OutputWaveFormat.SampleRate)) * DeviceBufferSize));
            }
        }

        #endregion

        #region Renderers

        List<IRendererData> renderers = null;

        public IRendererData[] Renderers
        {
            // Returns a copy so callers can enumerate it without holding syncRoot while renderers
            // register or leave.
            get { return (renderers.ToArray()); }
        }

        /// <summary>
        /// Renumbers renderers 0..n-1 in list order; callers already hold syncRoot, and the
        /// re-entrant lock here also covers direct calls.
        /// </summary>
        void ReIndexRenderers()
        {
            lock (syncRoot)
            {
                int i = 0;

                foreach (IRendererData r in renderers)
                {
                    r.setInstanceNumber(i);
                    i++;
                }
            }
        }

        //
        // Called from renderers when they get audio data
        // Note that we now CANNOT call our audiomemory from within this
        // method; this is because updating ourselves triggers further audio data
        // which therefore will cause a deadlock
        //
        public void RegisterRenderer(IRendererData r)
        {
            try
            {
                lock (syncRoot)
                {
                    // Null and already registered renderers are ignored, so registering twice
                    // leaves one entry and one index.
                    if (r != null)
                    {
                        if (!renderers.Contains(r))
                        {
                            renderers.Add(r);
                            // Each add renumbers the list, so a new renderer takes the last index.
                            ReIndexRenderers();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        IRendererData outputRendererData = null;

        //
        // Updates our singleton so that it contains
        // an up to date snapshot of all the known renderers and
        // their current wave data
        //
        public void UpdateOutputRenderer()
        {
            // Nothing is built before a driver has fixed the output format; settings changed
            // earlier only take effect on the next call after SelectDriver.
            if (OutputWaveFormat == null) return;

            lock (syncRoot)
            {
                // Slots line up with renderer positions; a renderer without a Renderer object
                // leaves its slot null.
                DSPSampleProvider[] samples = new DSPSampleProvider[renderers.Count];

                for (int i = 0; i < renderers.Count; i++)
                {
                    if (renderers[i].Renderer != null)
                    {
                        if (renderers[i].Inputs == null)
                        {
                            // Renderers without inputs are asked to set up their buffers first, so
                            // their DSPProvider can be collected just below.
                            renderers[i].Renderer.setBuffers();
                        }
                        samples[i] = renderers[i].DSPProvider;
                    }
                }

                // A null provider is the signal to build a new one; SelectDriver and
                // SetDesiredOutputSampleRate set it to null when the format changes.
                if (outputRendererData.DSPProvider == null)
                {
                    RendererError err;

                    err = outputRendererData.Initialize(samples);
                    if (err != RendererError.NoError)
                    {
                        // On failure the method returns before any channel mapping is built,
                        // leaving the provider null so StartStreaming reports NoSampleProvider.
                        Instance._LOGSRV.SendString("ERROR in UpdateOutputRenderer: " + err.ToText());
                        return;
                    }
                    // Marks the new provider as the output stage before the renderers are resynced
                    // against it.
                    outputRendererData.DSPProvider.IsOutputRenderer = true;
                    Resync("Outputrenderer initialized.");

                    Instance._LOGSRV.SendString("Initialized output renderer... InputCount: " + samples.Count().ToString());
                }
                else
                {
                    // If there are no renderers currently loaded, we need to make a silent input
                    // Otherwise input channel for all output channels and the driver will give an error in AudioInput

                    outputRendererData.DSPProvider.setInputs(samples, OutputWaveFormat, "UpdateOutputRenderer", hqResamplingMode);
                }

                // This is creating a complete cross-connection to avoid the output channel mapping being set to -1; 
                // in the end, this will be overwritten by the Channelm settings
                ConcurrentDictionary<int, List<int>> map = new ConcurrentDictionary<int, List<int>>();

                // Connects input n to output n modulo the output count: with 6 inputs and 2
                // outputs, inputs 0, 2 and 4 go to output 0 and inputs 1, 3 and 5 to output 1.
                for (int n = 0; n < outputRendererData.DSPProvider.InputChannelCount; n++)
                {
                    outputRendererData.DSPProvider.ConnectInputToOutput(n, n % outputRendererData.DSPProvider.OutputChannelCount, map);
                }
                // The finished map replaces the provider's mapping in one assignment, after every
                // connection has been added.
                outputRendererData.DSPProvider.ChannelMapping = map;
            }

        }

        //
        // Called when renderers are removed from the system
        // When last renderer is removed, last settings will be kept, but logged
        //
        public void UnRegisterRenderer(IRendererData r)
        {
            lock (syncRoot)
            {
                if (r != null)
                {
                    // Unknown and null renderers are ignored, so unregistering twice is harmless.
                    if (renderers.Contains(r))
                    {
                        renderers.Remove(r);
                        ReIndexRenderers();

                        // The removed renderer was not renumbered, so the log shows the index it
                        // held before removal.
                        Instance._LOGSRV.SendString("Unregister " + r.InstanceNumber.ToString());
                    }
                }
            }
        }

        public int RendererCount
        {
            get { return (renderers.Count); }
        }

        /// <summary>
        /// Exact, case-sensitive name match; every registered renderer must have a Renderer object,
        /// as its Name is read without a null check.
        /// </summary>
        public bool ExistsFilter(string name)
        {
            lock (syncRoot)
            {
                foreach (IRendererData r in renderers)
                {
                    if (r.Renderer.Name.Equals(name))
                    {
                        return (true);
                    }
                }
            }

            return (false);
        }

        //
        // Delete a renderer when orphaned
        //
        public void DisposeOrphaned(MultichannelAsioRenderer rd)
        {
            // A null filter has nothing to compare against, so the method returns without taking
            // the lock.
            if(rd == null)
            {
                return;
            }

            List<IRendererData> duplicates = null;

            lock (syncRoot)
            {
                // Works on a copy, so removing entries while looping backwards does not disturb
                // the shared renderers list.
                duplicates = new List<IRendererData>(renderers);

                for (int n = duplicates.Count-1; n >=0; n--)
                {
                    IRendererData r = duplicates[n];
                    try
                    {
                        //
                        // DS does in some cases not delete the last instance
                        //
                        if (r != null && r.Renderer != null && rd != r.Renderer)
                        {
                            // Another registered renderer object with the same name as the given
                            // filter is removed from its filter graph; the given filter itself is
                            // never removed.
                            if (r.Renderer.Name.Equals(rd.Name))
                            {
                                duplicates.Remove(r);
                                r.Renderer.FilterGraph.RemoveFilter(r.Renderer);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region Procedures

        /// <summary>
        /// Logs a failing result once, then forwards it, error or not, to every renderer so each
        /// can update its own state.
        /// </summary>
        public void UpdateData(RendererError error)
        {
            lock (syncRoot)
            {
                if (error != RendererError.NoError)
                    _LOGSRV.SendString(error.ToText());

                // The loop casts each entry to the concrete RendererData type, so every registered
                // renderer must be one.
                foreach (RendererData r in renderers)
                {
                    if (r != null && r.Renderer != null)
                    {
                        r.Renderer.processUpdateData(error);
                    }
                }
            }
        }



        public AudioOutputDeviceType CurrentDeviceType
        {
            get
            {
                if (audioOut != null)
                {
                    return (audioOut.CurrentDeviceType);
                }
                return (AudioOutputDeviceType.Undefined);
            }
        }

        public int[] SampleRatesSupported
        {
            get
            {
                // Returns null when the device or its rate list is missing, instead of an empty
                // array.
                if (audioOut == null || audioOut.SampleRatesSupported == null)
                {
                    return (null);
                }

                return (audioOut.SampleRatesSupported.ToArray());
            }
        }

        string driverName; // currently used driver

        public string DriverName
        {
            get { return (driverName); }
        }

        /// <summary>
        /// Re-selects only when the name really changes; with init false the name is stored and
        /// saved without touching the device, as LoadFromRegistry does.
        /// </summary>
        public RendererError setDriverName(string name, bool init = true)
        {
            RendererError error = RendererError.NoError;

            lock (syncRoot)
            {
                // The name must not be null, because Length is read first.
                if (name.Length == 0)
                {
                    name = "";
                }

                if (driverName == null || !driverName.Equals(name))
                {
                    lock (syncRoot)
                    {
                        isSelectingDriver = true;
                        driverName = name;

                        // Saved before the driver is tried, so the new name is persisted even if
                        // selecting it fails.
                        SaveToRegistry();

                        if (init)
                        {
                            error = SelectDriver();

                            UpdateData(error);

                            if (error != RendererError.NoError)
                            {
                                Instance._LOGSRV.SendString("Error: " + error.ToString());
                                // A failed selection returns here, after the error has reached
                                // every renderer through UpdateData.
                                return (error);
                            }
                        }

                        Instance._LOGSRV.SendString("Using driver: " + driverName);

                        isSelectingDriver = false;
                    }
                }
            }
            // Also returned when the name is unchanged or when init is false.
            return (RendererError.NoError);

        }


        public int BufferSizeMs
        {
            get
            {
                return (bufferSizeMs);
            }
            set
            {

                // Setting the same value does nothing; any other value reselects the current
                // driver under syncRoot.
                if (value != bufferSizeMs)
                {
                    lock (syncRoot)
                    {
                        isSelectingDriver = true;
                        bufferSizeMs = value;
                        UpdateData(SelectDriver());
                        Instance._LOGSRV.SendString("Changed buffersize to " + bufferSizeMs.ToString() + "ms.");
                        isSelectingDriver = false;
                    }
                }
            }
        }

        public float OverallBufferUtilization
        {
            get
            {
                // Only renderers reporting utilization above zero count: values 30, 0 and 50
                // average to (30 + 50) / 2 = 40.
                if (renderers == null || renderers.Count == 0)
                {
                    return (0);
                }
                float utilization = 0;
                int rendererCount = 0;
                foreach (IRendererData r in renderers)
                {
                    if (r.Renderer != null)
                    {
                        float rendererUtilization = r.Renderer.GetBufferAvgUtilization();
                        if (rendererUtilization > 0)
                        {
                            utilization = utilization + rendererUtilization;
                            rendererCount++;
                        }
                    }
                }
                if (rendererCount > 0)
                {
                    utilization = utilization / rendererCount;
                }

                return (utilization);
            }
        }

        public float Latency
        {
            get
            {
                // Takes that percentage of the total buffer length: 5000 ms at 40 % gives 5000 /
                // 100 * 40 = 2000 ms of pre-buffered audio.
                return ((float)Math.Round(bufferSizeMs/100.0f * OverallBufferUtilization));
            }
        }



        public string RendererStatistics
        {
            get
            {
                lock (syncRoot)
                {
                    string n = "";

                    if (renderers == null || renderers.Count == 0)
                    {
                        return ("No statistics yet available.");
                    }

                    n = n + ("Output device: " + driverName + "\r\n");

                    foreach (IRendererData r in renderers)
                    {
                        // Only renderers with at least one input are listed, since the estimate
                        // figures come from their first input.
                        if (r.Renderer != null && r.Inputs != null && r.Inputs.Count() > 0)
                        {
                            n = n + ("Buffer utilization renderer " + r.InstanceNumber.ToString() + ": " + Math.Round(r.Renderer.GetBufferUtilization()).ToString() + "%"
                                + " Size: " + r.DirectshowSampleSize.ToString() + " Bytes"
                                + " Est: " + r.Inputs[0].Estimate.ToString() + " e0/Est: " + (r.Inputs[0].lastR1 / r.Inputs[0].Estimate).ToString() + "\r\n");
                        }
                    }

                    n = n + ("Overall buffer utilization: " + Math.Round(OverallBufferUtilization, 1).ToString() + "%\r\n");
                    n = n + ("Pre-buffered audio: " + Latency.ToString() + " ms\r\n");
                    n = n + ("Total audio buffer length: " + bufferSizeMs.ToString() + " ms\r\n");
                    // Reading DeviceBufferSize here may re-initialize the driver if the device
                    // reports a zero buffer.
                    n = n + ("Device buffersize: " + DeviceBufferSize.ToString() + "\r\n");
                    n = n + ("Device buffer latency: " + DeviceBufferSizeMs.ToString() + " ms\r\n");
                    // ReadTime is in 100-ns units, so dividing by 10000 gives milliseconds.
                    n = n + ("Average renderer latency: " + (ReadTime / 10000f).ToString() + " ms\r\n");

                    return (n);
                }
            }
        }

        //
        // For WasApi:
        // Shared = 0, Exclusive = 1   
        // This call may only be executed if there is a wasapi driver 
        //
        public AudioClientShareMode WasApiMode
        {
            get
            {
                // Reports Shared when no device object exists.
                if (audioOut == null) return (AudioClientShareMode.Shared);
                return (audioOut.WasApiMode);
            }
            set
            {
                lock (syncRoot)
                {
                    if (audioOut == null)
                    {
                        Instance._LOGSRV.SendString("Could not set WASAPI-Mode (no AudioOut object)!");
                        return;
                    }

                    // The mode can only change while a WASAPI device is the current device;
                    // otherwise the request is logged and dropped.
                    if (CurrentDeviceType != AudioOutputDeviceType.WasApiDevice)
                    {
                        Instance._LOGSRV.SendString("Could not set WASAPI-Mode (no WASAPI driver selected)!");
                        return;
                    }

                    if (value != audioOut.WasApiMode)
                    {
                        isSelectingDriver = true;
                        audioOut.WasApiMode = value;
                        // The device is marked uninitialized so the following SelectDriver sets it
                        // up again in the new share mode.
                        audioOut.ResetInitialized();
                        // This key is written directly, so it is stored even while
                        // RegistryPersistence is false or settings are loading.
                        RendererData.SaveRegKey("WasApiMode", value);
                        UpdateData(SelectDriver());
                        Instance._LOGSRV.SendString("Switched to: " + audioOut.WasApiMode.ToText());
                        isSelectingDriver = false;
                    }
                }
            }
        }

        // Call of UpdateOutputRenderer() needed
        private bool hqResamplingMode = false;

        public bool HqResamplingMode
        {
            get { return (hqResamplingMode); }
            set
            {
                // Saved first, then applied by rebuilding the output inputs; hqResamplingMode is
                // passed to setInputs when the provider already exists.
                hqResamplingMode = value;
                SaveToRegistry();
                UpdateOutputRenderer();
            }
        }

        // Call of UpdateOutputRenderer() needed
        private bool automaticGainControl = false;

        public bool AutomaticGainControl
        {
            get
            {
                return (automaticGainControl);
            }
            set
            {
                automaticGainControl = value;
                SaveToRegistry();
                UpdateOutputRenderer();
            }
        }


        // Call of UpdateOutputRenderer() needed
        public float MaxGainValue
        {
            get { return (maxGainValue); }
            set
            {
                maxGainValue = value;
                SaveToRegistry();
                UpdateOutputRenderer();
            }
        }

        /// <summary>
        /// Zero means no custom rate, and SelectDriver then derives the rate from the renderers'
        /// input formats.
        /// </summary>
        int desiredOutputSampleRate = 0;

        public int DesiredOutputSampleRate
        {
            get { return (desiredOutputSampleRate); }
        }

        /// <summary>
        /// Acts only when the rate changes; the rate is stored per driver name, so each driver
        /// keeps its own choice.
        /// </summary>
        public RendererError SetDesiredOutputSampleRate(int value, bool init = true)
        {
            RendererError err = RendererError.NoError;

            if (desiredOutputSampleRate != value)
            {
                if (outputRendererData != null)
                {
                    // Dropping the provider forces UpdateOutputRenderer to build a new one at the
                    // new rate instead of reusing one built for the old rate.
                    outputRendererData.DSPProvider = null;
                }

                isSelectingDriver = true;
                desiredOutputSampleRate = value;

                RendererData.SaveRegKey("DesiredOutputSamplerate_" + driverName, desiredOutputSampleRate);

                // With init false only the value and its registry key change; the error passed to
                // UpdateData then stays NoError.
                if (init)
                {
                    err = SelectDriver();
                }

                UpdateData(err);
                isSelectingDriver = false;
            }
            return (err);
        }

        public WaveFormat InputWaveFormat
        {
            get
            {
                lock (syncRoot)
                {
                    WaveFormat bestRFormat = null;
                    int level = 0;

                    // Selects highes sampling rate of all renderers
                    // If output WaveFormat is not defined by the Driver, then the driver is initialized with this format, if not opened alread
                    foreach (RendererData r in renderers)
                    {
                        // Keeps the highest input rate; on a tie the first renderer wins, e.g.
                        // rates 44100, 48000, 48000 return the second renderer's format.
                        if (r.InputWaveFormat != null && r.InputWaveFormat.SampleRate > level)
                        {
                            level = r.InputWaveFormat.SampleRate;
                            bestRFormat = r.InputWaveFormat;
                        }
                    }

                    // Save for statistics
                    if (outputRendererData != null && outputRendererData.InputWaveFormat != null)
                    {
                        outputRendererData.InputWaveFormat = bestRFormat;
                    }

                    return (bestRFormat);

                }
            }
        }

        public bool IsAnyRendererStreaming
        {
            get
            {
                lock (syncRoot)
                {
                    foreach (RendererData r in renderers)
                    {
                        if (r.Renderer != null && r.Renderer.IsStreaming)
                        {
                            return (true);
                        }
                    }
                }

                return (false);
            }
        }

        public bool IsAnyStateChanging
        {
            get
            {
                foreach (RendererData r in renderers)
                {
                    // Polls each renderer with a 100 ms timeout; an intermediate state result from
                    // any one renderer means a state change is still in progress.
                    if (r.Renderer != null && r.Renderer.GetState(100, out FilterState istate) == Sonic.COMHelper.VFW_S_STATE_INTERMEDIATE)
                    {
                        return (true);
                    }
                }

                return (false);
            }
        }

        WaveFormat outputWaveFormat = null;

        public WaveFormat OutputWaveFormat
        {
            get
            {
                return (outputWaveFormat);
            }
        }

        public int OutputChannelCount
        {
            get
            {
                if (audioOut != null)
                {
                    return (audioOut.DriverOutputChannelCount);
                }

                return (0);
            }
        }

        /// <summary>
        /// Set for the length of a driver switch, so SoundCardLatency returns 0 instead of reading
        /// latency that mixes the old rate with the new driver.
        /// </summary>
        bool isSelectingDriver = false; // the order of things may be very ambigious otherwhise
        /// <summary>
        /// Suppresses SaveToRegistry while LoadFromRegistry calls setters, so loading cannot write
        /// back half-loaded values.
        /// </summary>
        bool isLoadingFromRegistry = false;

        public bool IsSelectingDriver
        {
            get { return (isSelectingDriver); }
        }

        public RendererError SelectDriver() // Select a driver by identifier
        {
            lock (syncRoot)
            {
                isSelectingDriver = true;

                if (audioOut == null)
                {
                    isSelectingDriver = false;
                    return (RendererError.DeviceNotFound);
                }

                PlaybackState state = audioOut.PlaybackState;

                // The device is stopped and polled once per second until it reports Stopped before
                // being disposed.
                audioOut.Stop();

                while (audioOut.PlaybackState != PlaybackState.Stopped)
                {
                    Thread.Sleep(1000);
                }

                audioOut.Dispose();
                // Forces a full collection and waits briefly after disposing, before the next
                // driver is opened.
                GC.Collect(GC.MaxGeneration);
                Thread.Sleep(100);

                RendererError err = RendererError.NoError;

                // Resolves the stored name to a device; a missing name ends the switch here with
                // the error.
                err = audioOut.SelectDriverByDeviceNameType(driverName);

                if (err != RendererError.NoError)
                {
                    isSelectingDriver = false;
                    return (err);
                }

                // Rate fallback order: 44100, replaced by the highest renderer input rate if the
                // device supports it, replaced again by a non-zero desired rate.
                int setSampleRate = 44100;

                if (InputWaveFormat != null)
                {
                    if (audioOut.IsSampleRateSupported(InputWaveFormat.SampleRate))
                    {
                        setSampleRate = InputWaveFormat.SampleRate;
                    }
                }

                // Setting a custom output samplerate. Note that this is enabled in ControlPanel only
                if (desiredOutputSampleRate != 0)
                {
                    setSampleRate = desiredOutputSampleRate;
                }

                // For WASAPI the device mix format sets rate and channels and only a desired rate
                // overrides the rate; the setSampleRate chosen above applies to other device types
                // only.
                if (audioOut.CurrentDeviceType == AudioOutputDeviceType.WasApiDevice)
                {
                    // Set to IEEE float always, otherwise problems with Directsound integer formats
                    WaveFormat deviceFormat = audioOut.getWasApiMixFormat();

                    outputWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(deviceFormat.SampleRate,deviceFormat.Channels);

                    if(desiredOutputSampleRate != 0)
                    {
                        outputWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(desiredOutputSampleRate, deviceFormat.Channels);
                    }
                }
                else
                {
                    outputWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(setSampleRate, audioOut.DriverOutputChannelCount);
                }
                // If SampleRate not supported, exit
                if (!audioOut.IsSampleRateSupported(outputWaveFormat.SampleRate))
                {
                    isSelectingDriver = false;
                    return (RendererError.SampleRateNotSupported);
                }

                // There is the potential problem when the SamplingRate has changed
                // Setting dsp provider null will force a new provider being initialized in UpdateOutputRenderer
                if (outputRendererData.DSPProvider != null)
                {
                    // The provider is kept only when its format matches the new one and the output
                    // data has inputs; otherwise it is dropped so StartStreaming builds a fresh
                    // one.
                    if (!outputWaveFormat.Equals(outputRendererData.DSPProvider.OutputWaveFormat) ||
                    outputRendererData.Inputs == null || (outputRendererData.Inputs != null && outputRendererData.Inputs.Count() == 0))
                    {
                        // Cleared under the provider's own lock so it is not removed in the middle
                        // of an operation that holds that lock.
                        lock (outputRendererData.DSPProvider.Lock)
                        {
                            outputRendererData.DSPProvider = null;
                        }
                    }
                }

                err = StartStreaming();

                // This line is logged before the result of StartStreaming is checked; a failure is
                // logged just after.
                Instance._LOGSRV.SendString("Selectdriver successfull for " + driverName);
                UpdateData(err);

                if (err != RendererError.NoError)
                {
                    Instance._LOGSRV.SendString("Startstreaming error on " + driverName + " " + err.ToText());
                    isSelectingDriver = false;
                    return (err);
                }

                // A successful switch re-arms the one-time automatic re-init in DeviceBufferSize.
                autoReInit = true;

                isSelectingDriver = false;
            }

            return (RendererError.NoError);
        }

        /// <summary>
        /// Returns the provider's lock when one exists and the singleton object otherwise, so
        /// callers always get an object to lock on.
        /// </summary>
        public object GetOutputLock()
        {
            if (outputRendererData != null && outputRendererData.DSPProvider != null)
            {
                return (outputRendererData.DSPProvider.Lock);
            }
            return (Instance);
        }

        public RendererError StartStreaming()
        {
            lock (syncRoot)
            {
                // Preconditions checked in order: a device, an output format from SelectDriver,
                // and output renderer data.
                if (audioOut == null)
                {
                    return (RendererError.DeviceNotFound);
                }

                if (OutputWaveFormat == null)
                {
                    return (RendererError.NoOutputFormat);
                }

                if (outputRendererData == null)
                {
                    return (RendererError.RendererNotInitialized);
                }

                // Builds or refreshes the output provider from the current renderers; a provider
                // still missing afterwards means initialization failed.
                UpdateOutputRenderer();

                if (outputRendererData.DSPProvider == null)
                {
                    return (RendererError.NoSampleProvider);
                }

                RendererError drerr=RendererError.NoError;

                // If WasApi, initialize driver to set  best bitness
                if(audioOut.CurrentDevice.DeviceType == AudioOutputDeviceType.WasApiDevice)
                {
                    // WASAPI devices get the sample width reported for this format: 16 or 24 bit
                    // integer providers, and the float provider for any other value.
                    switch (audioOut.getBitnessFor(audioOut.CurrentDevice, outputWaveFormat))
                    {
                        case 16:
                            drerr=audioOut.InitInternal(outputRendererData.DSPProvider.ToWaveProvider16());
                            break;
                        case 24:
                            drerr = audioOut.InitInternal(outputRendererData.DSPProvider.ToWaveProvider24());
                            break;
                        default:
                            drerr = audioOut.InitInternal(outputRendererData.DSPProvider.ToWaveProvider());
                            break;
                    }
                }
                else
                {
                    drerr = audioOut.InitInternal(outputRendererData.DSPProvider.ToWaveProvider());
                }

                UpdateData(drerr);

                if (drerr != RendererError.NoError)
                {
                    return (drerr);
                }

                if (audioOut.PlaybackState != PlaybackState.Playing)
                {
                    try
                    {
                        // A failure to play is mapped to ErrorInitializingDriver instead of being
                        // thrown.
                        audioOut.Play();
                    }
                    catch(Exception)
                    {
                        return (RendererError.ErrorInitializingDriver);
                    }
                    Instance._LOGSRV.SendString("Play submitted...");

                }
            }
            // Runs after the lock is released; Resync takes syncRoot itself and realigns renderers
            // to the newly started output.
            Resync("StartStreaming");


            return (RendererError.NoError);
        }

        public RendererError StopStreaming()
        {
            // stop output driver

            if (audioOut != null)
            {
                // Only a device that is not already stopped is told to stop; without a device this
                // still returns NoError.
                if (audioOut.PlaybackState != PlaybackState.Stopped)
                {
                    audioOut.Stop();
                }
            }

            return (RendererError.NoError);
        }

        public RendererError ContinueStreaming()
        {
            // The device object must exist here, as it is used without a null check; an
            // uninitialized device is set up again with the float provider before playing.
            if (!audioOut.IsInitialized && outputRendererData != null && outputRendererData.DSPProvider != null)
            {
                UpdateData(audioOut.InitInternal(outputRendererData.DSPProvider.ToWaveProvider()));
            }

            if (audioOut.PlaybackState != PlaybackState.Playing)
            {
                audioOut.Play();
            }

            return (RendererError.NoError);
        }

        public RendererError PauseStreaming()
        {
            lock (syncRoot)
            {
                // Pausing is refused silently while any renderer is still streaming, so one
                // renderer cannot cut off another's audio.
                if (IsAnyRendererStreaming)
                {
                    return (RendererError.NoError);
                }

                if (audioOut == null)
                {
                    return (RendererError.DeviceNotFound);
                }

                if (audioOut.PlaybackState != PlaybackState.Playing)
                {
                    return (RendererError.NoError);
                }

                // stop output driver

                audioOut.Pause();
            }

            return (RendererError.NoError);
        }

       public void DisposeDriver()
        {
            if(audioOut != null)
            {
                audioOut.Dispose();
            }
        }

        #endregion

        #region Registry

        // Delete everything when the driver version changed; in order to avoid inconsitencies with the new driver
        public void CheckRegistry()
        {
            // Settings survive only while the stored version matches the assembly file version; on
            // any mismatch the whole settings tree is deleted and the current version written.
            if(((string)RendererData.LoadRegKey("Driver_Version", "")).Equals(AssemblyInfo.AssemblyFileVersion))
            {
                return;
            }

            RendererData.DeleteRegTree("");
            RendererData.SaveRegKey("Driver_Version", AssemblyInfo.AssemblyFileVersion);
        }

        public void LoadFromRegistry()
        {
            // The flag stays set while the setters below run, so their SaveToRegistry calls return
            // early.
            isLoadingFromRegistry = true;

            if (audioOut == null)
            {
                isLoadingFromRegistry = false;
                return;
            }

            if (RegistryPersistence == false)
            {
                isLoadingFromRegistry = false;
                return;
            }

            // With no devices an empty driver name is stored without selection and the method goes
            // on to load the output options.
            if (DriverList == null || DriverList.Count() == 0)
            {
                setDriverName("", false);
                isLoadingFromRegistry = false;
            }
            else
            {
                string preferredDriver;

                // 64-bit and 32-bit processes keep separate driver keys, both defaulting to the
                // first listed device.
                if (IntPtr.Size == 8)
                {
                    preferredDriver = (string)RendererData.LoadRegKey("DriverName_x64", DriverList.First().DeviceNameType);
                }
                else
                {
                    preferredDriver = (string)RendererData.LoadRegKey("DriverName", DriverList.First().DeviceNameType);
                }


                // make sure the driver actually exists
                // could have been deleted
                if (audioOut.DriverExists(preferredDriver))
                {
                    // init is false, so the driver is only named here, not opened.
                    setDriverName(preferredDriver, false);
                }
                else
                {
                    setDriverName(audioOut.DeviceList.First().DeviceNameType, false);
                }

                // The desired rate is read under the driver name just chosen; a non-zero value
                // calls SetDesiredOutputSampleRate with init, which runs SelectDriver.
                int sr = int.Parse(RendererData.LoadRegKey("DesiredOutputSamplerate_" + driverName, 0).ToString());

                if (sr != 0)
                {
                    SetDesiredOutputSampleRate(sr);
                }

                isLoadingFromRegistry = false;
            }

            // Booleans are stored as bool.ToString text, so an upper-case comparison with TRUE
            // reads them back whatever the case.
            hqResamplingMode = (RendererData.LoadRegKey("HqResamplingMode", false).ToString().ToUpper() == "TRUE");
            automaticGainControl = (RendererData.LoadRegKey("AutomaticGainControl", false).ToString().ToUpper() == "TRUE");

            // These options are read after any driver selection above, so that selection did not
            // yet use the stored values.
            maxGainValue = float.Parse(RendererData.LoadRegKey("MaxGainValue", 1.0f).ToString());

        }

        public void SaveToRegistry()
        {
            if (RegistryPersistence == false) return;

            // No writes while persistence is off, while loading is in progress, or before any
            // driver name is known.
            if (isLoadingFromRegistry) return;

            if (driverName == null)
            {
                return;
            }

            // Writes to the key matching the process bitness, mirroring LoadFromRegistry.
            if (IntPtr.Size == 8)
            {
                RendererData.SaveRegKey("DriverName_x64", driverName);
            }
            else
            {
                RendererData.SaveRegKey("DriverName", driverName);
            }

            RendererData.SaveRegKey("HqResamplingMode", hqResamplingMode.ToString());
            RendererData.SaveRegKey("AutomaticGainControl", automaticGainControl.ToString());
            RendererData.SaveRegKey("MaxGainValue", maxGainValue);
        }

        #endregion

        #region ROT Registry

        AudioOutput audioOut = null;



        //
        // Drrrrrty hack to store instance in ROT during debugging.
        // Must be single instance because directshow looks up otherwhise
        //
        public static IAudioAdapter GetApiInstance()
        {
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot = null;

            // Only an HRESULT of 0 counts as success; otherwise null is returned.
            if (GetRunningObjectTable(0, out rot) == 0)
            {
                System.Runtime.InteropServices.ComTypes.IEnumMoniker monikerEnum;
                rot.EnumRunning(out monikerEnum);

                IntPtr fetched = new IntPtr();
                System.Runtime.InteropServices.ComTypes.IMoniker[] monikers = new System.Runtime.InteropServices.ComTypes.IMoniker[1];

                // Next returns 0 while it still hands out one moniker, so the loop walks every
                // running object once.
                while (monikerEnum.Next(1, monikers, fetched) == 0)
                {
                    System.Runtime.InteropServices.ComTypes.IBindCtx bindContext = null;
                    CreateBindCtx(0, out bindContext);

                    string monikerDisplayName;
                    monikers[0].GetDisplayName(bindContext, null, out monikerDisplayName);
                    // This matches the item moniker display form made by BuildMoniker, a delimiter
                    // followed by the item name with the process id, so only this process's
                    // registration is found.
                    string searchString = "!" + "MultichannelAsioRenderer::AudioOut" + " " + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();

                    if (monikerDisplayName.Equals(searchString))
                    {
                        object o;
                        rot.GetObject(monikers[0], out o);
                        // Returns null via the as cast if the registered object does not implement
                        // IAudioAdapter.
                        return o as IAudioAdapter;
                    }
                }
            }
            return null;
        }

        //
        // Register the AudioAdapter Singleton in ROT for debugging purposes only
        //
        public void Register_COMI()
        {
            System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot = null;
            // ThrowExceptionForHR turns a failing HRESULT into an exception, so registration stops
            // before a moniker is built.
            Marshal.ThrowExceptionForHR(OleHelper.GetRunningObjectTable(0, out rot));
            System.Runtime.InteropServices.ComTypes.IMoniker moniker;
            Marshal.ThrowExceptionForHR(BuildMoniker(out moniker));
            // Registers this instance with flags 0 under the per-process moniker that
            // GetApiInstance looks for.
            rot.Register(0, this, moniker);
        }

        static int BuildMoniker(out System.Runtime.InteropServices.ComTypes.IMoniker moniker)
        {

            // Both the delimiter and the item name are encoded as UTF-16 bytes before being passed
            // to CreateItemMoniker.
            UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
            string objectHint = "!";

            byte[] environmentHintBytes = unicodeEncoding.GetBytes(objectHint);

            // The item name embeds the current process id, so renderers in different processes get
            // different entries in the running object table.
            string processID = "MultichannelAsioRenderer::AudioOut" + " " + Process.GetCurrentProcess().Id.ToString();
            byte[] processNameBytes = unicodeEncoding.GetBytes(processID);

            return OleHelper.CreateItemMoniker(environmentHintBytes, processNameBytes, out moniker);
        }



        #endregion

        #endregion

    }
}
