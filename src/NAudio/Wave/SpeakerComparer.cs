using System.Collections.Generic;

namespace NAudio.Wave
{
    /// <summary>
    /// Klasse om te kijken of de gegeven virtual speakers hetzelfde speakernummer hebben
    /// </summary>
    internal class SpeakerComparer : IEqualityComparer<VirtualSpeaker>
    {
        /// <summary>
        /// Kijkt of de speakernummers gelijk zijn
        /// </summary>
        public bool Equals(VirtualSpeaker x, VirtualSpeaker y)
        {
            // Equality looks only at speakerNumber, so Except removes every element numbered -1,
            // which is the listener.
            return x.speakerNumber == y.speakerNumber;
        }

        /// <summary>
        /// Default hashcodegenerator
        /// </summary>
        public int GetHashCode(VirtualSpeaker obj)
        {
            unchecked
            {
                // The hash depends only on speakerNumber, which matches Equals.
                return 19 * 23 + obj.speakerNumber.GetHashCode();
            }
        }
    }
}
