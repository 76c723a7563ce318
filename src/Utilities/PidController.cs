using System;

namespace Utilities
{
    public sealed class PidController
    {
        private double processVariable;

        /// <summary>
        /// Define gain coefficients.  Once an appropriate form and magnitude of gains have been determined, the
        /// gains are fixed for the rest of the execution of the process controller.
        /// </summary>
        public PidController(double GainProportional, double GainIntegral, double GainDerivative, double OutputMax, double OutputMin)
        {
            this.GainDerivative = GainDerivative;
            this.GainIntegral = GainIntegral;
            this.GainProportional = GainProportional;
            this.OutputMax = OutputMax;
            this.OutputMin = OutputMin;
        }

        /// <summary>
        /// Reset / Initialization / Reinitialization of the controller.
        /// </summary>
        public void Reset()
        {
            IntegralTerm = 0.0;
        }

        /// <summary>
        /// PID controller calculation.
        /// </summary>
        public double ControlVariable(TimeSpan timeSinceLastUpdate)
        {
            // Set Point - Process Variable.
            double error = SetPoint - ProcessVariable;

            // Integrate the error and determine the integral term.
            IntegralTerm += (error * timeSinceLastUpdate.Ticks);
            double Iterm = GainIntegral * IntegralTerm;

            // Differentiate the Process Variable and determine the derivative term.
            double derivativeError = (ProcessVariable - ProcessVariableLast);
            double derivativeTime = timeSinceLastUpdate.Ticks;
            // No time passed: no derivative, instead of a division by zero.
            double DTerm = derivativeTime == 0 ? 0 : GainDerivative * (derivativeError / derivativeTime);

            double value = (GainProportional * error) + Iterm - DTerm;
            value = Clamp(value);
            return value;
        }

        /// <summary>
        /// The derivative term.
        /// </summary>
        public double GainDerivative
        {
            get;
            set;
        }

        /// <summary>
        /// The integral term.
        /// </summary>
        public double GainIntegral
        {
            get;
            set;
        }

        /// <summary>
        /// The proportional term.
        /// </summary>
        public double GainProportional
        {
            get;
            set;
        }

        public double OutputMax
        {
            get;
            private set;
        }

        public double OutputMin
        {
            get;
            private set;
        }

        /// <summary>
        /// Accumulated integral of the error.
        /// </summary>
        public double IntegralTerm
        {
            get;
            private set;
        }

        /// <summary>
        /// Process variable.
        /// </summary>
        public double ProcessVariable
        {
            get
            {
                return processVariable;
            }
            set
            {
                ProcessVariableLast = processVariable;
                processVariable = value;
            }
        }

        public double ProcessVariableLast
        {
            get;
            private set;
        }

        /// <summary>
        /// Desired set point.
        /// </summary>
        public double SetPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Limits the value to the output range to prevent output saturation.
        /// </summary>
        private double Clamp(double variableToClamp)
        {
            if (variableToClamp <= OutputMin)
            {
                return OutputMin;
            }
            if (variableToClamp >= OutputMax)
            {
                return OutputMax;
            }
            return variableToClamp;
        }

        /// <summary>
        /// Limits the value to the given range.
        /// </summary>
        private double Clamp(double variableToClamp, double min, double max)
        {
            if (variableToClamp <= min)
            {
                return min;
            }
            if (variableToClamp >= max)
            {
                return max;
            }
            return variableToClamp;
        }

        private double ScaleValue(double value, double valuemin, double valuemax, double scalemin, double scalemax)
        {
            double vp = (value - valuemin) / (valuemax - valuemin) * (scalemax - scalemin);
            return scalemin + vp;
        }
    }
}
