/*
 * Runs interleaved float samples through a chain of peaking biquad filters for each channel, one
 * filter per band, plus a 20 kHz low-pass per channel. Filters are kept by channel and band, so
 * each channel keeps its own filter history. Update re-reads the shared band array to pick up
 * changed frequency, gain or bandwidth.
 */
using NAudio.Dsp;
using NAudio.Wave;

namespace Utilities
{

    public class EqualizerBand
    {
        public float Frequency { get; set; }
        public float Gain { get; set; }
        public float Bandwidth { get; set; }
    }

    public class Equalizer
    {
        private readonly EqualizerBand[] bands;
        private readonly BiQuadFilter[,] filters;
        private readonly BiQuadFilter[,] lowPassFilters;
        private readonly int bandCount;
        private readonly int channels;
        private readonly WaveFormat waveFormat;


        public Equalizer(EqualizerBand[] bands, WaveFormat waveFormat)
        {
            this.waveFormat = waveFormat;
            this.bands = bands;
            bandCount = bands.Length;
            channels = waveFormat.Channels;
            filters = new BiQuadFilter[channels, bands.Length];
            lowPassFilters = new BiQuadFilter[channels, bands.Length];
            CreateFilters();

        }

        /// <summary>
        /// Creates the filters on first use; after that it only resets their coefficients in place,
        /// so the same objects carry on between updates.
        /// </summary>
        private void CreateFilters()
        {
            for (var n = 0; n < bandCount; n++)
            {
                var band = bands[n];
                for (var c = 0; c < channels; c++)
                {
                    if (filters[c, n] == null)
                        filters[c, n] = BiQuadFilter.PeakingEQ(waveFormat.SampleRate, band.Frequency, band.Bandwidth, band.Gain);
                    else
                        filters[c, n].SetPeakingEq(waveFormat.SampleRate, band.Frequency, band.Bandwidth, band.Gain);
                }
                for (var c2 = 0; c2 < channels; c2++)
                {
                    if (lowPassFilters[c2, n] == null)
                        lowPassFilters[c2, n] = BiQuadFilter.LowPassFilter(waveFormat.SampleRate, 20000, 2);
                    else
                        lowPassFilters[c2, n].SetLowPassFilter(waveFormat.SampleRate, 20000, 2);
                }
            }

        }

        public void Update()
        {
            CreateFilters();
        }

        public void ApplyEqualizer(float[] buffer, int offset, int count)
        {
            for (var i = 0; i < count; i++)
            {
                // Samples are interleaved: with two channels, i = 0, 2, 4 go through the left
                // filters and 1, 3, 5 through the right.
                var ch = i % channels;
                // With no bands this loop never runs, so samples pass through unchanged, skipping
                // the low-pass as well.
                for (var band = 0; band < bandCount; band++)
                {
                    buffer[offset + i] = filters[ch, band].Transform(buffer[offset + i]);
                    // One low-pass per channel; cascading it per band would multiply its resonance.
                    if (band == 0)
                        buffer[offset + i] = lowPassFilters[ch, band].Transform(buffer[offset + i]);
                }
            }
        }
    }


}
