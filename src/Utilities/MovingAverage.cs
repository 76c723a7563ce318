/*
 * Keeps a running sum beside a queue of the latest values, so Average needs no pass over the
 * values.
 */
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>Simple moving average over the last Period observations.</summary>
    public class MovingAverage
    {
        private readonly int period;
        private readonly Queue<double> values = new Queue<double>();
        private double sum;

        public MovingAverage(int period)
        {
            this.period = period;
        }

        public void AddObservation(double value)
        {
            values.Enqueue(value);
            sum += value;
            // Past Period values, the oldest value leaves the sum as it is dequeued. With period
            // 3, adding 1, 2, 3, 4 leaves 2, 3, 4 and an Average of 3.
            if (values.Count > period)
            {
                sum -= values.Dequeue();
            }
        }

        public double Average
        {
            // Gives 0 rather than NaN when nothing is held.
            get { return values.Count == 0 ? 0 : sum / values.Count; }
        }

        /// <summary>True once Period observations have arrived since the last Reset.</summary>
        public bool HasFullPeriod
        {
            get { return values.Count >= period; }
        }

        public void Reset()
        {
            values.Clear();
            sum = 0;
        }
    }
}
