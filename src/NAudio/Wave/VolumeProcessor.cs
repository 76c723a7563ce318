/*
 * Applies per-channel gain in place. Each channel has its own volume plus master, left and right
 * SmoothingParameter objects, and every sample is multiplied by the current Value of its own
 * volume, the master, and either the left or the right parameter. The setters round to three
 * decimals, pass the value through Clamp(0, 1), and re-initialize the parameters with the new
 * target. Redim sizes and replaces all four arrays, and the constructor calls it, so the channel
 * count must cover every channel later processed. Only the per-channel volumes are serialized.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Utilities;

namespace NAudio.Wave
{
    /// <summary>
    /// Deze klasse maakt het mogelijk om sample precieze volume aanpassing te doen in een audiostroom, zonder dat er vreemde geluidsonderbrekingen komen.
    /// </summary>
    [Serializable]
    public class VolumeProcessor : SampleProcessor
    {
        int channels;

        SmoothingParameter[] volumes;
        SmoothingParameter[] masterVolume;
        SmoothingParameter[] leftVolume;
        SmoothingParameter[] rightVolume;

        /// <summary>
        /// Cached last targets for master, left and right. The setters compare against these rather
        /// than the parameters, and Redim resets them to 1.
        /// </summary>
        float currentMasterVolume;
        float currentLeftVolume;
        float currentRightVolume;
        int smoothingDuration = 250;

        public float[] Volumes
        {
            get {
                // Builds a new array of CurrentValue per channel, so changing the returned array
                // does not change the processor.
                float[] volumes = new float[this.volumes.Length];
                for(int i = 0; i < this.volumes.Length;i++)
                {
                    volumes[i] = (float)this.volumes[i].CurrentValue;
                }
                return volumes;
            } 
        }
        public float MasterVolume
        {
            get { return this.currentMasterVolume; }
        }
        public void setMasterVolume(float value, bool init = false)
        {
            value = (float)Math.Round(value, 3);
            value = value.Clamp(0, 1);

            // A value equal to the cached one leaves the parameters untouched.
            if (value != currentMasterVolume)
            {
                foreach (SmoothingParameter volume in masterVolume)
                {
                    if (init)
                    {
                        volume.Initialize(value, 0);
                    }
                    else
                    {
                        // The second argument is SampleRate / 1000 in integer division, times
                        // (size of change + 1), times smoothingDuration: at 44100 Hz, going from 1
                        // to 0.5 gives 44 * 1.5 * 250 = 16500. With init it is 0.
                        volume.Initialize(value, (this.provider.WaveFormat.SampleRate/1000) * (Math.Abs(currentMasterVolume - value) + 1) * smoothingDuration);
                    }
                }
                currentMasterVolume = value;
            }
        }

        public float LeftVolume
        {
            get { return this.currentLeftVolume; }
        }
        public void setLeftVolume(float value, bool init = false)
        {
            value = (float)Math.Round(value, 3);
            value = value.Clamp(0, 1);

            if (value != currentLeftVolume)
            {
                foreach (SmoothingParameter volume in leftVolume)
                {
                    if (init)
                    {
                        volume.Initialize(value, 0);
                    }
                    else
                    {
                        // Same rule as the master setter, scaled by the change in left volume.
                        volume.Initialize(value, (this.provider.WaveFormat.SampleRate / 1000) * (Math.Abs(currentLeftVolume - value) + 1) * smoothingDuration);
                    }
                }
                currentLeftVolume = value;
            }
        }

        public float RightVolume
        {
            get { return this.currentRightVolume; }
        }
        public void setRightVolume(float value, bool init = false)
        {
            value = (float)Math.Round(value, 3);
            value = value.Clamp(0, 1);

            if (value != currentRightVolume)
            {
                foreach (SmoothingParameter volume in rightVolume)
                {
                    if (init)
                    {
                        volume.Initialize(value, 0);
                    }
                    else
                    {
                        volume.Initialize(value, (this.provider.WaveFormat.SampleRate / 1000) * (Math.Abs(currentRightVolume - value) + 1) * smoothingDuration);
                    }
                }
                currentRightVolume = value;
            }
        }

        /// <summary>
        /// Constructor: Zet het aantal kanalen voor het volume, voor gebruik met DSP
        /// </summary>
        public VolumeProcessor(IDSPSampleProvider provider, int channels) : base(provider)
        {
            this.Redim(channels);
        }

        /// <summary>
        /// Niets te resetten
        /// </summary>
        public override void Reset()
        {
        }

        public void Redim(int nChannels)
        {
            this.channels = nChannels;
            this.volumes = new SmoothingParameter[channels];
            this.masterVolume = new SmoothingParameter[channels];
            this.leftVolume = new SmoothingParameter[channels];
            this.rightVolume = new SmoothingParameter[channels];

            for (int i = 0; i < channels; i++)
            {
                // Fresh parameters replace any earlier ones, including values set by setVolume or
                // DeSerialize.
                volumes[i] = new SmoothingParameter(1.0d, 1.0d, 0.0d, 1.0d, 0.00);
                masterVolume[i] = new SmoothingParameter(1.0, 1.0, 0.0, 1.0, 0.0);
                leftVolume[i] = new SmoothingParameter(1.0, 1.0, 0, 1.0, 0.0);
                rightVolume[i] = new SmoothingParameter(1.0d, 1.0d, 0, 1.0d, 0.0d);
            }

            this.currentMasterVolume = 1.0f;
            this.currentLeftVolume = 1.0f;
            this.currentRightVolume = 1.0f;
        }

        /// <summary>
        /// Serialiseert deze klasse 
        /// </summary>
        public byte[] Serialize()
        {
            IFormatter formatter = new BinaryFormatter();
            byte[] result;
            using (MemoryStream mStream = new MemoryStream())
            {
                // The array is written as one object, which DeSerialize reads back as
                // SmoothingParameter[].
                formatter.Serialize(mStream, this.volumes);
                result = mStream.ToArray();
            }
            return result;
        }

        /// <summary>
        /// Deserialiseert in deze klasse 
        /// </summary>
        public void DeSerialize(byte[] data)
        {
            if(data == null)
            {
                return;
            }
            IFormatter formatter = new BinaryFormatter();
            // Reading goes through PreMergeToMergedDeserializationBinder. Any exception, whether
            // from a rejected type, bad data or a failed cast, is caught and the data is ignored.
            formatter.Binder = new PreMergeToMergedDeserializationBinder();
            SmoothingParameter[] result;
            try
            {

            using (MemoryStream mStream = new MemoryStream(data))
            {
                result = (SmoothingParameter[])formatter.Deserialize(mStream);
            }
            // Copies the first min(channels, result.Length) parameters: data for 8 channels loaded
            // into 4 keeps the first 4, and data for 2 replaces only channels 0 and 1.
            for (int i = 0; i < this.channels && i < result.Length; i++)
            {
                this.volumes[i] = result[i];
            }
            } catch(Exception)
            {

            }
        }

        /// <summary>
        /// Zet volume in bepaald kanaal
        /// </summary>
        public void setVolume(int channel, float volume, bool init = false)
        {
            // Channels at or above the count are ignored.
            if (channel >= this.channels)
            {
                return;
            }
            volume = (float)Math.Round(volume, 3);
            volume = volume.Clamp(0.0f, 1.0f);

            // Unlike the master, left and right setters, this compares with the parameter's
            // CurrentValue, which also sets the duration: at 44100 Hz, going from 0.2 to 0.8 gives
            // 44 * 1.6 * 250 = 17600.
            if (volume != this.volumes[channel].CurrentValue)
            {
                if (init)
                {
                    volumes[channel].Initialize(volume, 0);
                }
                else
                {
                    volumes[channel].Initialize(volume, (this.provider.WaveFormat.SampleRate/1000) * (Math.Abs(volumes[channel].CurrentValue - volume) + 1) * smoothingDuration);
                }
            }
        }

        /// <summary>
        /// Vraag het interne volume van bepaald kanaal
        /// </summary>
        public float getVolume(int channel)
        {
            if (channel >= this.channels)
            {
                // Channels out of range read as full volume.
                return 1.0f;
            }
            return (float)volumes[channel].CurrentValue;
        }

        /// <summary>
        /// Methode die het volume van een blok bytes in een audiostroom verandert.
        /// </summary>
        public override void processBuffer(float[] buffer, int offset, int count, int channel, long sampleCounter, long sampleRate)
        {
            // Enabled starts false in SampleProcessor, so the buffer is unchanged until a caller
            // sets it.
            if (!this.Enabled)
            {
                return;
            }
            // Any exception, such as a channel beyond the arrays, is caught. Samples already
            // written stay scaled, and the rest stay as they were.
            try
            {
                // Even channels (front left, ...) use the left gain and odd channels use the right gain.
                SmoothingParameter balanceVolume = (channel % 2 == 0) ? this.leftVolume[channel] : this.rightVolume[channel];
                int end = offset + count;
                for (int i = offset; i < end; i++)
                {
                    // The three Value reads happen once per sample, in this order, for every
                    // sample in the range.
                    double localVolume = volumes[channel].Value;
                    double localMaster = masterVolume[channel].Value;
                    double localBalance = balanceVolume.Value;
                    float extra = (float)(buffer[i] * localVolume * localMaster * localBalance);
                    buffer[i] = extra;
                }
            } catch(Exception)
            {
            }
        }
    }
}
