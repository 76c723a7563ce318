using System.Runtime.InteropServices;
using NAudio.Wave;

namespace MultichannelAsioRenderer
{
    /// <summary>
    /// The shared output adapter that every renderer of the process plays through: driver choice,
    /// output format, the output mixer, settings and the log server.
    /// </summary>
    [ComVisible(true)]
    [Guid("2A1E3F8B-6C1D-4E55-9B0A-3F4B7C9D2E61")]
    public interface IAudioAdapter
    {
        Logging.LoggingWebServerBase _LOGSRV { get; }
        LicenseFunctions.LicenseManager _LICENSEMANAGER { get; }
        AudioOutputDevice[] DriverList { get; }
        string DriverName { get; }
        RendererError setDriverName(string name, bool updateRendererDriver = true);
        int DesiredOutputSampleRate { get; }
        RendererError SetDesiredOutputSampleRate(int value, bool updateRendererSampleRate = true);
        string HintText { get; }
        bool HqResamplingMode { get; set; }
        bool AutomaticGainControl { get; set; }
        float MaxGainValue { get; set; }
        int AudioDelay { get; set; }
        int BufferSizeMs { get; set; }
        bool RegistryPersistence { get; set; }
        long AvgReadTime { get; set; }
        long ClockTime { get; }
        long DeviceTime { get; }
        long SoundCardLatency { get; }
        long PREBUFFER { get; }
        int DeviceBufferSize { get; }
        int DeviceBufferSizeMs { get; }
        int OutputChannelCount { get; }
        int[] SampleRatesSupported { get; }
        float OverallBufferUtilization { get; }
        float Latency { get; }
        string RendererStatistics { get; }
        bool IsAnyRendererStreaming { get; }
        PlaybackState PlayBackState { get; }
        WaveFormat OutputWaveFormat { get; }
        IRendererData OutputRendererData { get; }
        void RegisterRenderer(IRendererData r);
        void UnRegisterRenderer(IRendererData r);
        void UpdateOutputRenderer();
        void DisposeOrphaned(MultichannelAsioRenderer rd);
        void Resync(string reason);
        void ClearBuffer();
        RendererError SelectDriver();
        RendererError StartStreaming();
        RendererError StopStreaming();
        RendererError OpenDeviceControlPanel();
        void DisposeDriver();
        void LoadFromRegistry();
    }

    /// <summary>Events the adapter raises to COM clients; it declares none.</summary>
    [ComVisible(true)]
    [Guid("7D0C5B2E-9F3A-4C61-8E27-5A1B6D4F3C90")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAudioAdapterEvents
    {
    }
}
