using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public static class WaveFormatExtensions
    {
        /// <summary>Converts a float sample provider to 24-bit PCM.</summary>
        public static IWaveProvider ToWaveProvider24(this ISampleProvider sampleProvider)
        {
            return new SampleToWaveProvider24(sampleProvider);
        }

        /// <summary>
        /// The format as a WAVEFORMATEXTENSIBLE for COM clients: the WAVEFORMATEX fields are copied with
        /// cbSize and wReserved 0; an extensible format also gives its channel mask and subformat.
        /// </summary>
        public static WaveFormatExtensible NAudioWaveFormatToDirectShowWaveFormat(this WaveFormat _wfx)
        {
            if (_wfx == null)
            {
                return null;
            }
            var serialized = new MemoryStream();
            _wfx.Serialize(new BinaryWriter(serialized));
            byte[] wfex = new byte[40];
            if (_wfx.Encoding == WaveFormatEncoding.Extensible)
            {
                // Serialize writes the chunk length first; dwChannelMask and SubFormat follow the
                // 18 bytes of WAVEFORMATEX and wValidBitsPerSample.
                System.Array.Copy(serialized.ToArray(), 4 + 20, wfex, 20, 20);
            }
            using (var writer = new BinaryWriter(new MemoryStream(wfex)))
            {
                writer.Write((short)_wfx.Encoding);
                writer.Write((short)_wfx.Channels);
                writer.Write(_wfx.SampleRate);
                writer.Write(_wfx.AverageBytesPerSecond);
                writer.Write((short)_wfx.BlockAlign);
                writer.Write((short)_wfx.BitsPerSample);
                writer.Write((short)0);
                writer.Write((short)0);
            }
            GCHandle pinned = GCHandle.Alloc(wfex, GCHandleType.Pinned);
            try
            {
                return (WaveFormatExtensible)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(WaveFormatExtensible));
            }
            finally
            {
                pinned.Free();
            }
        }
    }
}
