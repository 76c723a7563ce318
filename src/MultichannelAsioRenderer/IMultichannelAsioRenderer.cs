using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using NAudio.Wave;

namespace MultichannelAsioRenderer
{
    // The renderer's API for COM clients: driver, sample rate, channel mapping, volumes, errors,
    // buffer figures, delay, registry persistence, control panel and clock.
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(true), Guid("9B3E6F21-4C7A-4D58-A2E9-7F1C3B5D8E40"),
        InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMultichannelAsioRenderer
    {
    //---------------------------
    // Error handling & logging
    //---------------------------
        [MethodImpl(MethodImplOptions.PreserveSig), DispId(1)]
        string getLastErrorMessage();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError getLastErrorCode();

    //---------------------------
    // Driver managing methods
    //---------------------------
        [MethodImpl(MethodImplOptions.PreserveSig)]
        string[] getDriverNames();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError setDriver(string driverName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int[] getSampleRates();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError setDesiredOutputSampleRate(int sampleRate);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError OpenDeviceControlPanel();

    //---------------------------
    // Streaming methods
    //---------------------------
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int getInputChannelCount();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int getOutputChannelCount();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        WaveFormatExtensible getInputWaveFormat();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        WaveFormatExtensible getOutputWaveFormat();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError setChannelMapping(bool[,] matrix);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError getChannelMapping(out bool[,] matrix);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError ConnectInputToOutput(int inputChannel, int outputChannel);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError DisconnectInputFromOutput(int inputChannel, int outputChannel);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError getOutputVolumes(out float[] volumes);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError setOutputVolumes(float[] volumes);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError getOutputVolume(int channel, out float volume);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError setOutputVolume(int channel, float volume);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError getMasterVolume(out float volume);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError setMasterVolume(float volume);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void setRegistryPersistence(bool onoff);

    //---------------------------
    // Buffers and timing
    //---------------------------
        [MethodImpl(MethodImplOptions.PreserveSig)]
        RendererError GetBufferLength(out int bufferLength);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetBufferSizeMs();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void SetBufferSizeMs(int bufferSizeMs);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        float GetBufferAvgUtilization();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        float GetOverallBufferUtilization();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        float GetLatency();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetAudioDeviceBufferSize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetAudioDelay();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void SetAudioDelay(int delay);

    //---------------------------
    // Reference clock
    //---------------------------
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetTime(out long pTime);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int AdviseTime(long baseTime, long streamTime, IntPtr hEvent, out int pdwAdviseCookie);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int AdvisePeriodic(long startTime, long periodTime, IntPtr hSemaphore, out int pdwAdviseCookie);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Unadvise(int dwAdviseCookie);
    }
}
