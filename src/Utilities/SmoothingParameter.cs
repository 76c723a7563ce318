/*
 * Steps a value linearly from a start to a target over a number of reads. Initialize sets the
 * target and restarts, and each Value read advances one step. The first Initialize jumps straight
 * to the target, because currentValue starts at -1, which marks that there is no value yet. Later
 * calls start from wherever the ramp stood.
 */
using System;

namespace Utilities
{
    [Serializable]
    internal class SmoothingParameter
    {
        public double startValue;
        public double endValue;
        public double duration;
        public double currentValue;
        public double t;
        public double diff;

        private object lockObject;

        public SmoothingParameter(double startValue, double endValue, double duration, double currentValue, double t)
        {
            this.lockObject = new object();
            this.startValue = startValue;
            this.endValue = endValue;
            this.duration = duration;
            this.t = t;
            this.diff = 0.0;
            this.currentValue = -1.0;
        }

        public double CurrentValue
        {
            get { return currentValue; }
            set { currentValue = value; }
        }


        private double linearTween(double t, double b, double c, double d)
        {
            return c * t / d + b;
        }

        public void Initialize(double endValue, double duration)
        {
            if (currentValue == -1.0)
            {
                currentValue = endValue;
                startValue = endValue;
            }
            else
            {
                startValue = currentValue;
            }
            this.endValue = endValue;
            this.duration = duration;
            this.diff = this.endValue - this.startValue;
            t = 0;
        }

        public double Value
        {
            get
            {
                // Zero duration returns startValue, which Initialize has set to the previous value
                // or, on first use, to the target.
                if (duration == 0)
                    return startValue;

                // For example, start 0, end 10 and duration 4 give reads of 0.025, 2.525, 5.025,
                // 7.525 and then 10, because t is clamped to at least 0.01 and grows by one per
                // read.
                t = (t > duration) ? duration : t < 0.01 ? 0.01 : t;

                if (t >= duration)
                    return endValue;

                currentValue = diff * t / duration + startValue;
                t++;
                return currentValue;
            }
        }
    }
}
