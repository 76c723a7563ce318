using NAudio.Wave;

/// <summary>
/// Per-renderer state: input buffers, mixer, volumes, speaker room, routing and their registry
/// persistence. The shared output instance has no renderer.
/// </summary>
public interface IRendererData
{
    MultichannelAsioRenderer.MultichannelAsioRenderer Renderer { get; }
    DSPSampleProvider DSPProvider { get; set; }
    BufferedSampleProvider[] Inputs { get; }
    IDSPSampleProvider[] InputsRenderers { get; }
    int InstanceNumber { get; }
    void setInstanceNumber(int n);
    RendererError Initialize(IDSPSampleProvider[] inputs);
    WaveFormat InputWaveFormat { get; set; }
    VolumeProcessor Volumes { get; }
    VirtualSpeakerRoom SpeakerRoom { get; }
    float MasterVolume { get; set; }
    float LeftVolume { get; set; }
    float RightVolume { get; set; }
    bool[,] ChannelMapping { get; set; }
    DirectShow.SPEAKER[] ChannelNames { get; }
    long DirectshowSampleSize { get; set; }
    int BufferLength { get; }
    void setChannelNames(System.IntPtr formatPtr);
    RendererError createNewSpeakerRoom();
    void SaveDependantToRegistry(int nInputChannels, int nOutputChannels);
    void SaveChannelMappingToRegistry(int nInputChannels, int nOutputChannels);
    void Dispose();
}
