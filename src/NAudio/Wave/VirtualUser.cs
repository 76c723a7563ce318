using System;

namespace NAudio.Wave
{
    /// <summary>
    /// De klasse VirtualUser is een klasse die de positie weergeeft van de gebruiker op de virtuele ruimte
    /// Deze klasse is bijna hetzelfde als een VirtualSpeaker, echter heeft hetzelfde geen boxnummer.
    /// </summary>
    [Serializable]
    public class VirtualUser : VirtualSpeaker
    {
        /// <summary>
        /// The listener always uses number -1 in the room, and the room uses -1 to tell the
        /// listener apart from speakers. It starts at (1,1), not at the origin.
        /// </summary>
        public VirtualUser(int number) : base(number) { this.Position = new Vector2D(1, 1); }
    }
}
