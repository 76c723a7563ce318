/*
 * Decodes a block of raw interleaved audio bytes into floats sample by sample. The format's bits
 * per sample chooses the decoding, and at 32 bits the float test decides between IEEE float and
 * signed integer.
 */
using System;
using NAudio.Dmo;
using NAudio.Wave;

namespace NAudio.Utils
{
    public static class SampleConverter
    {
        /// <summary>
        /// Converts interleaved PCM (8, 16, 24 or 32 bit) or IEEE float samples, also in a
        /// WAVE_FORMAT_EXTENSIBLE format, to interleaved floats in -1..1.
        /// </summary>
        public static unsafe float[] ConvertToIeee(WaveFormat format, byte* data, int lengthBytes)
        {
            var extensible = format as WaveFormatExtensible;
            bool isFloat = format.Encoding == WaveFormatEncoding.IeeeFloat
                || (extensible != null && extensible.SubFormat == AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT);
            int bytesPerSample = format.BitsPerSample / 8;
            // Trailing bytes that do not fill a whole sample are dropped: 10 bytes of 24-bit data
            // give 10 / 3 = 3 samples.
            var samples = new float[lengthBytes / bytesPerSample];
            for (int i = 0; i < samples.Length; i++)
            {
                byte* p = data + i * bytesPerSample;
                switch (bytesPerSample)
                {
                    case 1:
                        // 8-bit PCM is unsigned with 128 as silence, so byte 0 gives -1 and byte
                        // 255 gives 127/128.
                        samples[i] = (p[0] - 128) / 128f;
                        break;
                    case 2:
                        samples[i] = *(short*)p / 32768f;
                        break;
                    case 3:
                        // Casting the top byte to sbyte extends the sign: bytes 00 00 80 give
                        // -8388608, which is -1.
                        samples[i] = (p[0] | (p[1] << 8) | ((sbyte)p[2] << 16)) / 8388608f;
                        break;
                    case 4:
                        samples[i] = isFloat ? *(float*)p : *(int*)p / 2147483648f;
                        break;
                    default:
                        throw new ArgumentException("Unsupported sample size: " + format.BitsPerSample + " bits");
                }
            }
            return samples;
        }
    }
}
