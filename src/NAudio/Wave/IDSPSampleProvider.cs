/*
 * Abstract sample-provider base: subclasses implement Read, may override Data (null by default),
 * and share a settable virtual WaveFormat.
 */
namespace NAudio.Wave
{
    public abstract class IDSPSampleProvider : ISampleProvider
    {
        public abstract int Read(float[] buffer, int offset, int count);

        public virtual IRendererData Data
        {
            get
            {
                return null;
            }
        }

        public virtual WaveFormat WaveFormat { get; set; }
    }
}
