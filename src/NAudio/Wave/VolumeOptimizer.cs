using System.Linq;

namespace NAudio.Wave
{
    /// <summary>
    /// Scales samples by a gain that follows the buffer peak. Quiet samples below 0.2 in magnitude reset the
    /// gain to 1, and every output is halved.
    /// </summary>
    class VolumeOptimizer : SampleProcessor
    {
        private float oldVolume = 0.0f;

        public VolumeOptimizer(IDSPSampleProvider provider) : base(provider) { }

        public override void Reset()
        {
            oldVolume = 0.0f;
        }

        public override void processBuffer(float[] buffer, int offset, int count, int channel, long sampleCounter, long sampleRate)
        {
            // The peak is the largest magnitude in the range from offset to offset + count.
            float max = buffer.Skip(offset).Take(count).Max(x => System.Math.Abs(x));
            max = max > 1 ? 1 : max;
            float calculatedVolume = oldVolume;
            int noffset = offset + count;

            for (int i = offset; i < noffset; i++)
            {
                if(System.Math.Abs(buffer[i]) < 0.2)
                {
                    calculatedVolume = 1.0f;
                }
                else
                {
                    // The step uses the full array length, so the gain only moves slightly per
                    // sample toward the last peak.
                    calculatedVolume += (max - oldVolume) / (buffer.Length - 1);
                }
                buffer[i] = (buffer[i] * calculatedVolume)/2;
            }
            oldVolume = max;
        }
    }
}
