using System;

namespace NAudio.Wave
{
    /// <summary>
    /// Representeerd een virtuele speaker in een virtuele ruimte die bijv een PD vertegenwoordigd
    /// Een virtuele speaker projecteert op een veelvoud aan fysieke speakers
    /// een virtuele speaker heeft een positie x, y en een volume
    /// </summary>
    [Serializable]
    public class VirtualSpeaker : IComparable
    {
        private Vector2D position = new Vector2D(0, 0);
        public int speakerNumber;
        public float volume;

        /// <summary>
        /// De positie van de virtuele speaker
        /// </summary>
        public Vector2D Position {
            set { this.position = value; }
            get { return this.position; }
        }

        public VirtualSpeaker(int number)
        {
            this.speakerNumber = number;
        }

        public int CompareTo(object obj)
        {
            // Orders speakers by volume only. The cast throws if obj is not a VirtualSpeaker.
            return this.volume.CompareTo(((VirtualSpeaker)obj).volume);
        }

        public bool pointInside(int x, int y, int w, int h)
        {
            // Hit test of the box that starts at the speaker position and spans w by h. Both edges
            // count as inside.
            return (x >= this.position.X && x <= this.position.X + w && y >= this.position.Y && y <= this.position.Y + h);
        }
    }
}
