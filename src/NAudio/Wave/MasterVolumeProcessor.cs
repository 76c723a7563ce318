using System;

namespace NAudio.Wave
{
    /// <summary>
    /// De class MasterVolumeProcessor is een sample-processor om een volume-verandering sampling-preceiez te doen verlopen.
    /// Met deze processor is het mogelijk om een snelle volume-verandering in 2**buffersize sampleverandering te laten plaatsvinden
    /// bijvoorbeeld: buffergrootte is 512 = 1024 sampleverandering. bij een sampling-rate van 44100 Hz, is deze volumeverandering in 23ms
    /// true.
    /// </summary>
    public class MasterVolumeProcessor : SampleProcessor
    {

        /// <summary>
        /// Master-volume is het volume dat we willen veranderen over de totale amplitude, deze volume is van 0 tot 1
        /// </summary>
        float masterVolume = 1.0f;
        /// <summary>
        /// Oude volume, vorige gemiddelde volume
        /// </summary>
        float oldVolume = 1.0f;

        /// <summary>
        /// Ramp position from 0 to 1 between oldVolume and masterVolume.
        /// </summary>
        float effectCounter = 1f;

        /// <summary>
        /// Constructor
        /// </summary>
        public MasterVolumeProcessor(IDSPSampleProvider provider) : base(provider) { }

        /// <summary>
        /// Reset de interne volume-waarden
        /// </summary>
        public override void Reset()
        {
            effectCounter = 1f;
        }

        /// <summary>
        /// Zet het volume, volume is in [0.1,1]
        /// </summary>
        public void setMasterVolume(float v)
        {
            v = (float)Math.Round(v, 3);
            // A negative value becomes 0.1, not 0. Values between 0 and 0.1 are kept as given.
            this.masterVolume = v > 1.0f ? 1.0f : v < 0 ? 0.1f : v;
            effectCounter = 0.0f;
        }
        /// <summary>
        /// Lees het momenteel masterVolume
        /// </summary>
        public float getMasterVolume()
        {
            return this.masterVolume;
        }

        /// <summary>
        /// De sample-precieze volume-procedure
        /// </summary>
        public override void processBuffer(float[] buffer, int offset, int count, int channel, long sampleCounter, long sampleRate)
        {
            float calculatedVolume = oldVolume;
            int noffset = offset + count;

            // Step is 1/(2·count), so one buffer only covers half of the ramp. For count 512 the
            // step is about 0.00098, and the buffer ends halfway between the old and the target
            // volume.
            float step = (float)(1 / (float)count / 2);
            // The counter restarts on every buffer. The next buffer continues from the reached
            // oldVolume, so the volume approaches the target geometrically over successive
            // buffers.
            effectCounter = 0;

            for (int i = offset; i < noffset; i++)
            {
                if(effectCounter <= 1)
                {
                    effectCounter += step;
                } else if (effectCounter >= 1)
                {
                    effectCounter = 1;
                }
                calculatedVolume = oldVolume + ((masterVolume - oldVolume) * effectCounter);
                calculatedVolume = calculatedVolume > 1.0f ? 1.0f : calculatedVolume < 0.0f ? 0.0f : calculatedVolume;
                float newval = (float)(buffer[i] * calculatedVolume);
                // Output is hard-clipped to [-1, 1] after scaling.
                newval = newval > 1 ? 1 : newval < -1 ? -1 : newval;
                buffer[i] = newval;
            }
            // The last applied gain becomes the start of the next buffer's ramp.
            oldVolume = calculatedVolume;
        }
    }
}
