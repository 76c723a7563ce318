using System.Runtime.InteropServices;

namespace MultichannelAsioRenderer
{
    /// <summary>The kind of an output device; the texts are part of the driver names stored in the registry.</summary>
    public enum AudioOutputDeviceType
    {
        Undefined,
        [Text("ASIO")]
        AsioDevice,
        [Text("WASAPI")]
        WasApiDevice,
        All
    }

    /// <summary>An output device as COM clients see it.</summary>
    [ComVisible(true)]
    [Guid("5E8D1A3C-2B7F-4A90-8C64-1F9E0D7B2A53")]
    public interface IAudioOutputDevice
    {
        AudioOutputDeviceType DeviceType { get; }
        string ID { get; }
        string DeviceName { get; }
        string DeviceNameType { get; }
    }
}
