/*
 * Turns an FFT result into display data on demand: one magnitude per pair of bins, those
 * magnitudes scaled by their tracked range, and 20 frequency bars with their lower, upper and
 * middle frequencies in Hz. Each derived array is computed on first access and cached, so later
 * reads return the same arrays. The min, max and height values read as 0 until Magnitudes has been
 * read, and BarHeight reads as 0 until one of the bar properties has been read.
 */
using NAudio.Dsp;
using System;
using System.Linq;

namespace NAudio.Wave
{
    public class FftEventArgs : EventArgs
    {
        private float[] magnitudes;
        private float[] normalizedMagnitudes;
        private float[] frequencyBars;
        private float[] lowerBounds;
        private float[] upperBounds;
        private float[] avgBounds;

        /// <summary>
        /// Filled only as out parameters of calculateMagnitudes, so both read 0 until Magnitudes
        /// has been read once.
        /// </summary>
        private float magMin;
        private float magMax;

        /// <summary>
        /// Set only by getFrequencyBars, which stores the largest bar value here.
        /// </summary>
        private float barHeight;
        private int barRange = 1000;
        private long sampleRate;

        public FftEventArgs(Complex[] result,long sampleRate)
        {
            Result = result;
            this.sampleRate = sampleRate;
        }

        public Complex[] Result { get; private set; }

        public float[] Magnitudes
        {
            get
            {
                if (magnitudes == null)
                {
                    magnitudes = calculateMagnitudes(Result, out magMin, out magMax);
                }
                return magnitudes;
            }
        }

        public float BarHeight
        {
            get { return this.barHeight; }
        }

        public int BarRange
        {
            get { return this.barRange; }
            set { this.barRange = value; }
        }

        public float MagintudesMax
        {
            get { return this.magMax; }
        }
        public float MagintudesMin
        {
            get { return this.magMin; }
        }

        public float MagintudeHeight
        {
            get { return Math.Abs(this.magMax - this.magMin); }
        }

        private void getFrequencyBars()
        {
            if (this.frequencyBars == null)
            {
                // One call fills the bars, barHeight and all three bound arrays, so reading any
                // one of the four bar properties runs the whole calculation.
                this.frequencyBars = this.calculateFrequencyBars(this.sampleRate, this.barRange, out this.barHeight, out this.lowerBounds,out this.upperBounds,out this.avgBounds);
            }
        }

        public float[] FrequencyBars {
            get {
                getFrequencyBars();
                return this.frequencyBars;
            }
        }
        public float[] LowerBounds
        {
            get {
                getFrequencyBars();
                return this.lowerBounds;
            }
        }
        public float[] UpperBounds
        {
            get
            {
                getFrequencyBars();
                return this.upperBounds;
            }
        }
        public float[] AvgBounds {
            get { getFrequencyBars();
                return this.avgBounds;
            }
        }

        public float[] NormalizedMagnitudes
        {
            get
            {
                if (this.normalizedMagnitudes == null)
                {
                    this.normalizedMagnitudes = calculateNormalizedMagnitutes();
                }
                return this.normalizedMagnitudes;
            }
        }

        private float[] calculateNormalizedMagnitutes()
        {
            // Reading Magnitudes first makes sure magMin and magMax are set before MagintudeHeight
            // is used. Each value is multiplied by 1 / (max - min) without subtracting min: with
            // max 10 and min 2, a magnitude of 10 becomes 1.25 and 2 becomes 0.25.
            float[] mags = this.Magnitudes;
            float[] normalized = new float[mags.Length];
            for (int i = 0; i < mags.Length;i++){
                // This divides by max minus min. If every tracked magnitude is equal, the height
                // is zero and the results stay 0.
                normalized[i] = this.MagintudeHeight == 0 ? 0 : 1 / this.MagintudeHeight * mags [i];
            }
            return normalized;
        }


        private float[] calculateMagnitudes(Complex[] buffer,out float min,out float max)
        {
            // Entry i sums the moduli of bins 2i and 2i+1, so only the first half of the buffer is
            // read: 1024 bins give 256 magnitudes taken from bins 0 to 511.
            float[] result = new float[ buffer.Length / 4];

            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < result.Length; i++)
            {
                int j = i*2;
                float power1 = Math.Abs(buffer[j].X * buffer[j].X + buffer[j].Y*buffer[j].Y);
                float power2 = Math.Abs(buffer[j + 1].X*buffer[j+1].X + buffer[j + 1].Y * buffer[j + 1].Y);
                // If either bin of a pair has zero power, the entry is set to 1 instead of the
                // sum.
                if(power1 == 0 || power2 == 0)
                {
                    result[i] = 1;
                }
                else
                {
                    result[i] = (float)Math.Abs(Math.Sqrt(power1));
                    result[i] += (float)Math.Abs(Math.Sqrt(power2));
                    result[i] = Math.Abs(result[i]);
                }
                // The lowest tenth of entries is left out of min and max: with 256 entries, only i
                // from 26 upward is tracked.
                if (i > result.Length / 10) {
                    if (result [i] > max) {
                        max = result [i];
                    }
                    if (result [i] < min) {
                        min = result [i];
                    }
                }
            }
            return result;
        }


        private float[] calculateFrequencyBars(long sampleRate, long barRange,out float barHeight,out float[] lb, out float[] ub, out float[] avg)
        {
            int barCount = 20;

            float[] magnitudes = this.Magnitudes;
            float nyquist = sampleRate / 2f;
            // The bars span 0 to at most 22050 Hz in 20 equal widths. At 44100 Hz each bar is
            // 1102.5 Hz wide; at higher sample rates, frequencies above 22050 Hz fall in no bar.
            float size = (nyquist > 22050 ? 22050 : nyquist) / barCount;
            // The magnitudes span 0 to Nyquist, so each bar averages the magnitudes that fall in
            // its size. Example: 256 magnitudes at 48000 Hz give 11.76 magnitudes per bar.
            float indices = size / (nyquist / magnitudes.Length);

            float[] bars = new float[barCount];
            lb = new float[barCount];
            ub = new float[barCount];
            avg = new float[barCount];
            float lower = 0;
            float upper = size;
            float min = float.MaxValue;
            float max = float.MinValue;

            for (int j = 0; j < barCount; j++)
            {
                float sum = 0;
                // Bar j covers the indices from the floor of j * indices up to, but not including,
                // (j + 1) * indices; the bound check skips any index past the end.
                for (int i = (int)(j * indices); i < (j + 1) * indices; i++)
                {
                    if (i < magnitudes.Count())
                        sum += magnitudes[i];
                }
                // The sum is divided by the fractional width, not by the number of indices that
                // were added.
                bars[j] = sum / (float)indices ;

                lb[j] = lower;
                ub[j] = upper;
                avg[j] = lower + (upper - lower) / 2f;
                if (bars[j] > max) max = bars[j];
                if (bars[j] < min) min = bars[j];
                lower += size;
                upper += size;
            }
            barHeight = bars.Max();
            return bars;
        }
    }
}
