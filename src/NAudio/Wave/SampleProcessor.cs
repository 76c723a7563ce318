/*
 * Base for in-place sample processors: each one holds its provider, starts disabled, and rewrites
 * one channel's range of a buffer in processBuffer.
 */
namespace NAudio.Wave
{
    public abstract class SampleProcessor
    {
        protected IDSPSampleProvider provider;

        public SampleProcessor(IDSPSampleProvider provider)
        {
            this.provider = provider;
        }

        public bool Enabled { get; set; } = false;
        public abstract void processBuffer(float[] buffer, int offset, int count, int channel, long sampleCounter, long sampleRate);
        public abstract void Reset();
    }
}
