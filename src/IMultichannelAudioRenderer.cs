/*
 * Declares the COM-visible dual interface of the renderer: error reporting, driver selection,
 * channel counts and wave formats, an input-to-output routing matrix, and per-channel and master
 * volumes. PreserveSig on every method makes its declared return value the COM return value
 * instead of an HRESULT, so most calls report status as a RendererError and hand data back through
 * out parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using DirectShow;
using System.Runtime.CompilerServices;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using MultichannelAudioRenderer;

// IMultichannelAudioRenderer can be used in COM, expose all API functions through this interface
[SuppressUnmanagedCodeSecurity]
[Guid("6542783A-2719-4910-8B12-0CE4B899B525"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface IMultichannelAudioRenderer
{
//---------------------------
// Error handling & logging
//---------------------------
    [MethodImpl(MethodImplOptions.PreserveSig), DispId(1)]
    string getLastErrorMessage();

//---------------------------
// Driver managing methods
//---------------------------
    [MethodImpl(MethodImplOptions.PreserveSig)]
    string[] getDriverNames();

    [MethodImpl(MethodImplOptions.PreserveSig)]
    RendererError setDriver(string driverName);

//---------------------------
// Streaming methods
//---------------------------
    [MethodImpl(MethodImplOptions.PreserveSig)]
    RendererError getLastErrorCode();

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int getInputChannelCount();

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int getOutputChannelCount();

    /// <summary>
    /// Formats come back as NAudio WaveFormatExtensible values, with one getter for the input side
    /// and one for the output side.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    WaveFormatExtensible getInputWaveFormat();

    [MethodImpl(MethodImplOptions.PreserveSig)]
    WaveFormatExtensible getOutputWaveFormat();

    /// <summary>
    /// Routing is a two-dimensional bool array; ConnectInputToOutput and DisconnectInputFromOutput
    /// change single routes by input and output channel index.
    /// </summary>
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

    /// <summary>
    /// These are the single-channel counterparts of getOutputVolumes and setOutputVolumes,
    /// addressed by output channel index.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    RendererError getOutputVolume(int channel, out float volume);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    RendererError setOutputVolume(int channel, float volume);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    RendererError getMasterVolume(out float volume);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    RendererError setMasterVolume(float volume);

    /// <summary>
    /// Takes NAudio's AudioClientShareMode, Shared or Exclusive, and returns no status.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    void setWasApiMode(AudioClientShareMode mode);

    /// <summary>
    /// Declared here so a COM client can release the renderer through this interface.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    void Dispose();
}
