using NAudio.Wave;

namespace MultichannelAsioRenderer.SampleProvider
{
    /// <summary>
    /// The notice an unlicensed renderer mixes into its output: a mono float recording held in memory
    /// and played in a loop for ever. The recording is missing art; one second of silence stands in
    /// for it.
    /// </summary>
    public class LoopingBufferedSampleProvider : ISampleProvider
    {
        private readonly float[] samples;
        private int position;

        public LoopingBufferedSampleProvider()
        {
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(44100, 1);
            samples = new float[WaveFormat.SampleRate];
        }

        public WaveFormat WaveFormat { get; }

        public int Read(float[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                buffer[offset + i] = samples[position];
                position = (position + 1) % samples.Length;
            }
            return count;
        }
    }
}
