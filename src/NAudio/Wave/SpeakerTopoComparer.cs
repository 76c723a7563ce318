using System.Collections.Generic;

namespace NAudio.Wave
{
    /// <summary>
    /// class om speakers op volgorde richting een middenpunt te sorteren
    /// gebruikt descriptieve denkbeeldige assenstelsel met middelpunt MID
    /// En 'West'-as
    /// </summary>
    public class SpeakerTopoComparer : IComparer<VirtualSpeaker>
    {
        private Vector2D centroid = null;

        public SpeakerTopoComparer(Vector2D centroid)
        {
            this.centroid = centroid;
        }

        public int Compare(VirtualSpeaker x, VirtualSpeaker y)
        {
            // Speakers are sorted by their angle around the centroid, measured against the +X
            // axis. Equal angles compare as equal.
            Vector2D west = new Vector2D(1, 0);
            double lx = Vector2D.GetAngle(x.Position - this.centroid, west);
            double ly = Vector2D.GetAngle(y.Position - this.centroid, west);
            if (lx > ly)
            {
                return 1;
            }
            else if (lx < ly)
            {
                return -1;
            }
            return 0;
        }
    }
}
