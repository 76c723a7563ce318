// Stand-in for the WASAPI endpoints of NAudio.Wasapi (Windows Core Audio): these machines have no
// audio endpoints, so the enumerator lists none and no WasapiOut can be opened. Only the types and
// members the output adapter names are here.
using System;
using System.Collections;
using System.Collections.Generic;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render,
        Capture,
        All
    }

    [Flags]
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = 15
    }

    public enum AudioClientShareMode
    {
        Shared,
        Exclusive
    }

    public struct PropertyKey
    {
        public Guid formatId;
        public int propertyId;

        public PropertyKey(Guid formatId, int propertyId)
        {
            this.formatId = formatId;
            this.propertyId = propertyId;
        }
    }

    public static class PropertyKeys
    {
        public static readonly PropertyKey PKEY_AudioEngine_DeviceFormat = new PropertyKey(new Guid("f19f064d-082c-4e27-bc73-6882a1bb8e4c"), 0);
    }

    public class PropertyStoreProperty
    {
        public object Value { get; internal set; }
    }

    public class PropertyStore
    {
        private readonly Dictionary<PropertyKey, PropertyStoreProperty> values = new Dictionary<PropertyKey, PropertyStoreProperty>();

        /// <summary>
        /// Every lookup throws here, since nothing ever fills the store; NAudio's PropertyStore
        /// returns null for a key the device does not have.
        /// </summary>
        public PropertyStoreProperty this[PropertyKey key]
        {
            get
            {
                PropertyStoreProperty p;
                if (!values.TryGetValue(key, out p))
                {
                    throw new KeyNotFoundException();
                }
                return p;
            }
        }
    }

    public class AudioClient
    {
        public WaveFormat MixFormat { get; internal set; }

        /// <summary>
        /// Refuses every format whatever the share mode; NAudio's AudioClient asks the device's
        /// audio engine.
        /// </summary>
        public bool IsFormatSupported(AudioClientShareMode shareMode, WaveFormat desiredFormat)
        {
            return false;
        }
    }

    public class MMDevice
    {
        public string ID { get; internal set; }
        public string FriendlyName { get; internal set; }
        public DeviceState State { get; internal set; }
        public PropertyStore Properties { get; } = new PropertyStore();
        public AudioClient AudioClient { get; } = new AudioClient();
    }

    public class MMDeviceCollection : IEnumerable<MMDevice>
    {
        private readonly List<MMDevice> devices = new List<MMDevice>();

        public IEnumerator<MMDevice> GetEnumerator()
        {
            return devices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MMDeviceEnumerator : IDisposable
    {
        public MMDeviceCollection EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState dwStateMask)
        {
            return new MMDeviceCollection();
        }

        public MMDevice GetDevice(string id)
        {
            throw new ArgumentException("No audio endpoint " + id);
        }

        public void Dispose()
        {
        }
    }

    public class AudioSessionEventsCallback
    {
        public AudioSessionEventsCallback(IAudioSessionEventsHandler handler)
        {
            Handler = handler;
        }

        public IAudioSessionEventsHandler Handler { get; }
    }

    public class AudioSessionControl
    {
        private readonly List<IAudioSessionEventsHandler> clients = new List<IAudioSessionEventsHandler>();

        /// <summary>
        /// The session control passed in is ignored, and registered handlers are only kept in a
        /// list and never called; NAudio registers them with the session so that its events reach
        /// them.
        /// </summary>
        public AudioSessionControl(IAudioSessionControl audioSessionControl)
        {
        }

        public void RegisterEventClient(IAudioSessionEventsHandler eventClient)
        {
            clients.Add(eventClient);
        }
    }
}

namespace NAudio.CoreAudioApi.Interfaces
{
    public enum AudioSessionState
    {
        AudioSessionStateInactive,
        AudioSessionStateActive,
        AudioSessionStateExpired
    }

    public enum AudioSessionDisconnectReason
    {
        DisconnectReasonDeviceRemoval,
        DisconnectReasonServerShutdown,
        DisconnectReasonFormatChanged,
        DisconnectReasonSessionLogoff,
        DisconnectReasonSessionDisconnected,
        DisconnectReasonExclusiveModeOverride
    }

    public interface IAudioSessionControl
    {
    }

    public interface IAudioSessionEventsHandler
    {
        void OnVolumeChanged(float volume, bool isMuted);
        void OnDisplayNameChanged(string displayName);
        void OnIconPathChanged(string iconPath);
        void OnChannelVolumeChanged(uint channelCount, IntPtr newVolumes, uint channelIndex);
        void OnGroupingParamChanged(ref Guid groupingId);
        void OnStateChanged(AudioSessionState state);
        void OnSessionDisconnected(AudioSessionDisconnectReason disconnectReason);
    }
}

namespace NAudio.Wave
{
    /// <summary>WASAPI output; there is no endpoint here to open.</summary>
    public class WasapiOut : IDisposable
    {
        public WasapiOut(NAudio.CoreAudioApi.MMDevice device, NAudio.CoreAudioApi.AudioClientShareMode shareMode, bool useEventSync, int latency)
        {
            throw new NotSupportedException("No WASAPI endpoint on this machine");
        }

        public PlaybackState PlaybackState { get; private set; }
        public float Volume { get; set; }
        public long AvgReadTime { get; private set; }
        public int BufferSize { get; private set; }
        public int LatencyMs { get; private set; }

        public long GetPositionTime()
        {
            return 0;
        }

        public void Init(IWaveProvider waveProvider)
        {
        }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        public void ClearBuffer()
        {
        }

        public void Dispose()
        {
        }
    }
}
