using NAudio.Dsp;

namespace NAudio.Wave.SampleProviders
{
    /// <summary>
    /// NAudio's WDL resampler as a mixer input: resamples its source to an output rate that can be
    /// changed, scaled by the playback rate (DirectShow SetRate) and the data playback rate that rate
    /// matching sets. Data is the source's, so the mixer knows which renderer an input belongs to.
    /// </summary>
    public class WdlResamplingSampleProvider : IDSPSampleProvider
    {
        private readonly WdlResampler resampler = new WdlResampler();
        private readonly ISampleProvider source;
        private readonly int channels;
        private double outputSampleRate;
        private double dataPlaybackRate = 1.0;
        private double playbackRate = 1.0;

        public WdlResamplingSampleProvider(ISampleProvider source, int newSampleRate, bool interp = true, int filtercnt = 2, bool sinc = false)
        {
            this.source = source;
            channels = source.WaveFormat.Channels;
            resampler.SetMode(interp, filtercnt, sinc);
            resampler.SetFilterParms();
            resampler.SetFeedMode(false);
            SetOutputSampleRate(newSampleRate);
        }

        public ISampleProvider Source
        {
            get { return source; }
        }

        public override IRendererData Data
        {
            get { return (source as IDSPSampleProvider)?.Data; }
        }

        /// <summary>Factor on the source rate that keeps the renderer in step with its stream clock.</summary>
        public double DataPlaybackRate
        {
            get { return dataPlaybackRate; }
            set
            {
                dataPlaybackRate = value;
                UpdateRates();
            }
        }

        /// <summary>The graph's playback rate.</summary>
        public double PlaybackRate
        {
            get { return playbackRate; }
            set
            {
                playbackRate = value;
                UpdateRates();
            }
        }

        public void SetMode(bool interp, int filtercnt, bool sinc)
        {
            resampler.SetMode(interp, filtercnt, sinc);
        }

        public void SetOutputSampleRate(double sampleRate)
        {
            outputSampleRate = sampleRate;
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat((int)sampleRate, channels);
            UpdateRates();
        }

        /// <summary>Changes the output rate and starts resampling afresh, dropping the resampler's history.</summary>
        public void SetNewOutputSampleRate(double sampleRate)
        {
            SetOutputSampleRate(sampleRate);
            resampler.Reset();
        }

        private void UpdateRates()
        {
            resampler.SetRates(source.WaveFormat.SampleRate * dataPlaybackRate * playbackRate, outputSampleRate);
        }

        public override int Read(float[] buffer, int offset, int count)
        {
            int framesRequested = count / channels;
            float[] inBuffer;
            int inBufferOffset;
            int inNeeded = resampler.ResamplePrepare(framesRequested, channels, out inBuffer, out inBufferOffset);
            int inAvailable = source.Read(inBuffer, inBufferOffset, inNeeded * channels) / channels;
            int outAvailable = resampler.ResampleOut(buffer, offset, inAvailable, framesRequested, channels);
            return outAvailable * channels;
        }
    }
}
