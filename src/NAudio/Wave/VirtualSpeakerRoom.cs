/*
 * Models a 2D room of numbered virtual speakers and one listener, a VirtualUser numbered -1 kept
 * last in the same list, and turns the listener's position into per-speaker volumes. In UserMode
 * the volumes come from distances relative to the speaker centroid; in SpatialMode they are
 * relative to the nearest speaker. Either way they are written to one VolumeProcessor channel per
 * speaker, in list order. In SpatialMode, FFT events from the provider move the listener toward
 * speakers with more spectral energy. Layouts are saved and restored with BinaryFormatter through
 * PreMergeToMergedDeserializationBinder; list replacements and FFT updates run under lock(this).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace NAudio.Wave
{
    /// <summary>
    /// Deze klasse representeerd een virtuele ruimte met audiobronnen in deze ruimte
    /// en virtuele luidsprekers in deze ruimte.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class VirtualSpeakerRoom : IDisposable
    {
        DSPSampleProvider provider;
        /// <summary>
        /// After Initialize, this holds speakers numbered 1 to nSpeakers at indices 0 to nSpeakers
        /// - 1, followed by the user. Methods that take an index use this order, not the speaker
        /// number.
        /// </summary>
        List<VirtualSpeaker> speakers;

        [ComVisible(false)]
        public enum VolumeProjectionMode
        {
            UserMode, SpatialMode
        }

        public VolumeProjectionMode volumeProjectionMode = VolumeProjectionMode.UserMode;
        private VolumeProcessor volumeProcessor = null;
        private int nSpeakers;
        int angleCounter;
        int timerCounter = 0;
        int fftDataCounter = 0;
        bool layouted = false;

        public bool IsLayouted {
            get {
                return this.layouted;
            }
            set {
                this.layouted = value;
            }
        }
        /// <summary>
        /// Start angle in degrees for FFTSpacialMapping. It grows by 45 for each bar louder than
        /// the event's BarHeight and is never wrapped.
        /// </summary>
        float stepCounter = 0;

        Vector2D bpmLine = new Vector2D(1, 0);
        Vector2D currentBpmLine = new Vector2D(1,0);

        public VirtualSpeakerRoom(DSPSampleProvider provider, int nSpeakers)
        {
            this.Initialize(provider, nSpeakers);
        }

        /// <summary>
        /// Initialiseerd het dataveld van de virtuele ruimte
        /// </summary>
        public void Initialize(DSPSampleProvider provider, int nSpeakers)
        {
            provider.fftCalculated += this.updateFFTData;
            this.nSpeakers = nSpeakers;
            this.provider = provider;
            speakers = new List<VirtualSpeaker>();
            for (int i = 0; i < nSpeakers; i++)
            {
                // Numbering from 1 leaves -1 free for the user, which getSpeakers and getUser find
                // by number.
                this.speakers.Add(new VirtualSpeaker(i+1));
            }
            this.speakers.Add(new VirtualUser(-1));
        }

        public void setVolumeProcessor(ref VolumeProcessor vp)
        {
            if (provider == null)
            {
                return;
            }

            // Redim replaces all of the processor's parameters with nSpeakers fresh channels; the
            // projection then writes the current volumes into them.
            vp.Redim(this.nSpeakers);
            this.volumeProcessor = vp;
            calculateVolumesProjection();
        }

        public VolumeProcessor getVolumeProcessor()
        {
            return this.volumeProcessor;
        }

        /// <summary>
        /// The object parameter fits a System.Threading.TimerCallback. The angle advances 5 degrees
        /// per call and wraps at 360, even outside SpatialMode.
        /// </summary>
        private void TimerFunction(object s)
        {
            timerCounter++;
            this.angleCounter = (this.angleCounter + 5) % 360;
            if(this.volumeProjectionMode != VolumeProjectionMode.SpatialMode)
            {
                return;
            }
            calculateVolumesProjection();
        }

        public void updateFFTData(object sender, FftEventArgs e)
        {
            if (this.volumeProjectionMode != VolumeProjectionMode.SpatialMode)
            {
                return;
            }
            fftDataCounter++;
            // Volumes are recomputed from the user position left by the previous event, before
            // this event moves the user.
            this.calculateVolumesProjection();
            lock (this)
            {
                float[] magnitudes = e.Magnitudes;
                if (magnitudes == null) return;
                // FrequencyBars is read before BarHeight because the event fills BarHeight only
                // when it first calculates its bars.
                float[] mags = e.FrequencyBars;

                float extent = (float)this.getExtent().Length();

                Vector2D mid = this.calculateCentroid();
                List<VirtualSpeaker> ourSpeakers = this.getSpeakers();
                // getSpeakers returns a new list, so this angular sort around the centroid leaves
                // the stored order, which maps speakers to volume channels, unchanged.
                ourSpeakers.Sort(new SpeakerTopoComparer(mid));

                float[] weightedAverages = new float[ourSpeakers.Count];
                //calculate weighted average energy per speaker
                for (int i = 0; i < ourSpeakers.Count; i++)
                {
                    // The 20 bars are shared out in sorted order: 4 speakers get 5 bars each,
                    // while 3 speakers get 6 each and bars 18 and 19 go unused. With more than 20
                    // speakers count is 0, the average becomes 0 / 0 = NaN, and the NaN check
                    // below puts the user at the centroid.
                    var count = mags.Length / ourSpeakers.Count;
                    float tempEnergy = 0;
                    for (int j = count * i; j < count * (i + 1); j++)
                    {
                        if (e.BarHeight != 0)
                        {
                            // Each bar is scaled by 1 / BarHeight, so the loudest bar counts as
                            // the full diagonal of the extent.
                            tempEnergy += (1 / e.BarHeight * System.Math.Abs(mags[j])) * extent;
                        }
                    }
                    weightedAverages[i] = tempEnergy / count;
                }
                Vector2D balancedPointVector = new Vector2D(0, 0);
                // Speakers are taken in pairs, and the last one pairs with the first when the
                // count is odd. The sum is halved after each pair, so earlier pairs weigh less:
                // with 4 speakers the result is pair0 / 4 + pair1 / 2.
                for (int i = 0; i < ourSpeakers.Count; i += 2)
                {
                    VirtualSpeaker sp1 = ourSpeakers[i];
                    VirtualSpeaker sp2 = ourSpeakers[(i + 1) % ourSpeakers.Count];

                    var v1 = weightedAverages[i];
                    var v2 = weightedAverages[(i + 1) % ourSpeakers.Count];

                    Vector2D v1T = (sp1.Position - mid).Normalize();
                    Vector2D v2T = (sp2.Position - mid).Normalize();

                    balancedPointVector += v1T * v1 + v2T * v2;
                    balancedPointVector /= 2.0;
                }
                balancedPointVector = mid + balancedPointVector;
                if (Double.IsNaN(balancedPointVector.X) || Double.IsNaN(balancedPointVector.Y))
                {
                    balancedPointVector = mid;
                }
                this.getUser().Position = balancedPointVector;
            }
        }

        /// <summary>
        /// Keeps the last len entries of a and negates those at indices up to a.Length / 2. With 20
        /// bars and len 11, entries 9 and 10 are negated and entries 11 to 19 are kept as they are.
        /// </summary>
        private float[] reduceArray(float[] a, int len)
        {
            float[] result = new float[len];

            int j = a.Length - len;
            int i = 0;
            while(j < a.Length)
            {
                result[i] = a[j] * (j > a.Length / 2 ? 1 : -1);
                j++;
                i++;
            }
            return result;
        }

        public void FFTSpacialMapping(object sender, FftEventArgs e)
        {
            Vector2D mid = this.calculateCentroid();
            Vector2D extent = this.getExtent();
            Vector2D userPosition;
            Vector2D balancedPointVector = new Vector2D(0, 0);
            //Get the audio frequency magnitudes
            float[] mags = reduceArray(e.FrequencyBars, e.FrequencyBars.Length - 9);
            // The range of the kept bars sets the scale. A flat spectrum gives a range of 0, which
            // is replaced by 1 so the division stays finite.
            float highest = mags.Max() - mags.Min();
            if(highest == 0)
            {
                highest = 1;
            }
            float barHeight = 1f/highest;
            float average = mags.Average();
            var cStep = 360f / mags.Length;
            double oldAngle = this.stepCounter;
            double maxlen = 0;
            for (int i = 0; i < mags.Length; i++)
            {
                var normalizedMag = (1/highest) * mags[i];
                // Sine on X and cosine on Y put angle 0 along +Y, and a negated bar lands on the
                // opposite side of the centroid.
                var x = mid.X + Math.Sin(oldAngle * Math.PI / 180) * normalizedMag * extent.X;
                var y = mid.Y + Math.Cos(oldAngle * Math.PI / 180) * normalizedMag * extent.Y;

                userPosition = new Vector2D(x, y);

                if (mags[i] > e.BarHeight)
                {
                    stepCounter += 45;
                }

                var dist = (userPosition - mid).Length();

                // Each new point is averaged with the running result, so the last bars weigh most
                // and the starting zero vector keeps 1 / 2^11 of the weight.
                balancedPointVector = (balancedPointVector + userPosition) / 2.0;
                if(dist > maxlen)
                {
                    maxlen = dist;
                }

                oldAngle = (oldAngle + cStep) % 360;
            }

            this.getUser().Position = balancedPointVector;
        }

        private Vector2D[] calculateSpeakerVectors()
        {
            Vector2D centroid = calculateCentroid();
            List<VirtualSpeaker> onlySpeakers = getSpeakers();
            Vector2D[] speakerVectors = new Vector2D[onlySpeakers.Count];
            for (int i = 0; i < onlySpeakers.Count; i++)
            {
                speakerVectors[i] = centroid - onlySpeakers[i].Position;
            }
            return speakerVectors;
        }

        public Vector2D getBpmLine()
        {
            return this.bpmLine;
        }

        public List<VirtualSpeaker> getSpeakers()
        {
            List<VirtualSpeaker> users = new List<VirtualSpeaker> { new VirtualSpeaker(-1) };
            // Except compares by speaker number through SpeakerComparer, so it drops the user and
            // any later entry that repeats a number. It returns a new list in stored order.
            return speakers.Except(users, new SpeakerComparer()).ToList();
        }

        public List<VirtualSpeaker> getAllElements()
        {
            // Returns the stored list itself, user included, so changes to it change the room.
            return this.speakers;
        }

        public VirtualUser getUser()
        {
            // First throws InvalidOperationException when no entry has number -1, and the cast
            // requires that entry to be a VirtualUser.
            return (VirtualUser)speakers.Where(s => s.speakerNumber == -1).First();
        }

        /// <summary>
        /// Zet de positie van een speaker op (x,y)
        /// </summary>
        public void setSpeakerPosition(int speaker, float x, float y)
        {
            // speaker is an index into the full list, so after Initialize 0 is speaker number 1
            // and nSpeakers is the user.
            speakers[speaker].Position = new Vector2D(x, y);
        }

        /// <summary>
        /// Vraag de positie op van een speaker als vektor
        /// </summary>
        public Vector2D getSpeakerPosition(int speaker)
        {
            return speakers[speaker].Position;
        }

        /// <summary>
        /// Sla de lay-out van deze klasse op in een bestand
        /// </summary>
        public void saveToFile(String fileName)
        {
            // FileMode.Create overwrites an existing file, and the whole list, user included, is
            // written.
            using (Stream stream = File.Open(fileName, FileMode.Create))
            {
                var bin = new BinaryFormatter();
                bin.Serialize(stream, this.speakers);
            }
        }

        /// <summary>
        /// Laad tot nSpeakers uit een bestand
        /// </summary>
        public void loadFromFile(String fileName)
        {
            var list = new List<VirtualSpeaker>();
            using (Stream stream = File.Open(fileName, FileMode.Open))
            {
                var bin = new BinaryFormatter();
                bin.Binder = new PreMergeToMergedDeserializationBinder();
                list = (List<VirtualSpeaker>)bin.Deserialize(stream);
            }
            lock (this)
            {
                // At most nSpeakers entries are kept, and nSpeakers is then recounted from the
                // non-user entries, so a load can shrink the room but never grow it: a file with 6
                // speakers loaded into a room of 4 keeps the first 4. First throws when the file
                // holds no VirtualUser.
                this.speakers = list.OfType<VirtualSpeaker>().Take(this.nSpeakers).ToList();
                this.speakers.Add(list.OfType<VirtualUser>().First());
                this.nSpeakers = getSpeakers().Count;
            }
        }

        public byte[] Serialize()
        {
            IFormatter formatter = new BinaryFormatter();
            byte[] result;
            using (MemoryStream mStream = new MemoryStream())
            {
                // The mode and the list are written as two objects, one after the other, and
                // DeSerialize reads them back in that order.
                formatter.Serialize(mStream,this.volumeProjectionMode);
                formatter.Serialize(mStream, this.speakers);
                result = mStream.ToArray();
            }
            return result;
        }

        public void DeSerialize(byte[] data)
        {
            if (data == null)
            {
                return;
            }
            IFormatter formatter = new BinaryFormatter();

            formatter.Binder = new PreMergeToMergedDeserializationBinder();
            List<VirtualSpeaker> result;

            using (MemoryStream mStream = new MemoryStream(data))
            {
                try
                {
                    // The mode is assigned as soon as it is read, so if reading the list then
                    // fails, the new mode stays while the speakers are unchanged.
                    this.volumeProjectionMode = (VolumeProjectionMode)formatter.Deserialize(mStream);
                    result = (List<VirtualSpeaker>)formatter.Deserialize(mStream);
                }
                catch (Exception)
                {
                    result = null;
                }
            }
            if(result == null)
            {
                return;
            }
            lock (this)
            {
                this.speakers = result.OfType<VirtualSpeaker>().Take(this.nSpeakers).ToList();
                this.speakers.Add(result.OfType<VirtualUser>().First());
                this.nSpeakers = getSpeakers().Count;
            }
            this.layouted = true;
        }

        /// <summary>
        /// Bereken het middelpunt van de virtuele ruimte
        /// </summary>
        public Vector2D calculateCentroid()
        {
            Vector2D mid = new Vector2D(0, 0);
            // The user is excluded, and a room with no speakers gives the origin.
            if (getSpeakers().Count == 0)
            {
                return mid;
            }
            var a = this.getSpeakers();
            foreach (VirtualSpeaker s in getSpeakers())
            {
                mid += s.Position;
            }
            mid /= (getSpeakers().Count);
            return mid;
        }

        /// <summary>
        /// Berekent de grootte van de virtuele ruimte
        /// </summary>
        public Vector2D getExtent()
        {
            // Because the bounds start at 0, the box always includes the origin: speakers at (2,3)
            // and (5,7) give an extent of (5,7), not (3,4).
            double minx = 0, maxx = 0, miny = 0, maxy = 0;
            foreach (VirtualSpeaker s in getSpeakers())
            {
                if (s.Position.X < minx)
                {
                    minx = s.Position.X;
                }
                if (s.Position.X > maxx)
                {
                    maxx = s.Position.X;
                }
                if (s.Position.Y < miny)
                {
                    miny = s.Position.Y;
                }
                if (s.Position.Y > maxy)
                {
                    maxy = s.Position.Y;
                }
            }
            return new Vector2D(maxx - minx, maxy - miny);
        }

        /// <summary>
        /// Berekent de struktuur tussen de virtuele gebruiker en een virtuele speaker
        /// Deze methode is puur voor het tekenen van een lijn
        /// </summary>
        public Vector2D calculateProjection(VirtualSpeaker s)
        {
            VirtualUser user = getUser();
            if (user == null)
            {
                return new Vector2D(0, 0);
            }
            var mid = calculateCentroid();
            var projectionVector = user.Position - s.Position;
            var originalVector = mid - s.Position;
            var value1 = projectionVector.Length();
            if (projectionVector.Length() < 0)
            {
                return new Vector2D(0, 0);
            }
            return projectionVector;
        }

        /// <summary>
        /// Zoekt de index van een van de virtuele speakers die de virtuele gebruiker het
        /// dichts-bij is
        /// </summary>
        public int getShortestIndex()
        {
            var list = getSpeakers();
            VirtualUser user = getUser();
            var mid = calculateCentroid();
            // Returns -1 when the centroid is at the origin. That covers an empty room and also a
            // layout symmetric around (0,0), such as speakers at (-1,0) and (1,0). Among equally
            // close speakers, the strict less-than keeps the first.
            if (mid.Length() == 0 || list.Count() == 0)
            {
                //only at init. for spatial model requiered.
                return -1;
            }
            int index = 0;
            double shortest = (user.Position - list[0].Position).Length();
            for (int i = 0; i < list.Count; i++)
            {
                double distance = (user.Position - list[i].Position).Length();
                if (distance < shortest)
                {
                    index = i;
                    shortest = distance;
                }
            }
            return index;
        }

        /// <summary>
        /// Mean distance from the user to each speaker, or -1 under the same conditions as
        /// getShortestIndex.
        /// </summary>
        public double getAverageDistance()
        {
            var list = getSpeakers();
            VirtualUser user = getUser();
            if (calculateCentroid().Length() == 0 || list.Count() == 0)
            {
                return -1;
            }
            double len = 0;
            list.ForEach(s => { len += (user.Position - s.Position).Length(); });

            return len / list.Count;
        }

        /// <summary>
        /// Berekent de volumes aan de hand van de afstand tussen de gebruiker en de dichtstbijzijnde speaker
        /// </summary>
        public void calculateVolumesSpatialMode()
        {
            VirtualUser user = getUser();
            if (user == null)
            {
                return;
            }
            Vector2D mid = calculateCentroid();
            if (mid.Length() == 0)
            {
                return;
            }
            var ShortestIndex = getShortestIndex();
            if (ShortestIndex < 0)
            {//only at init applicable
                return;
            }
            var avgDistanceFromUser = getAverageDistance();
            List<VirtualSpeaker> list = getSpeakers();
            double originalVectorLen;
            {
                Vector2D projectionVector;
                var closestSpeaker = list[ShortestIndex];
                projectionVector = user.Position - closestSpeaker.Position;

                // The distance to the nearest speaker is the reference length for every volume
                // below.
                originalVectorLen = projectionVector.Length();
            }

            for (int i = 0; i < list.Count; i++)
            {
                var speaker = list[i];
                var userVector = user.Position - speaker.Position;
                float dist = (float)(originalVectorLen - userVector.Length());
                if(dist == 0)
                {
                    dist = 0.00001f;
                }

                // For a speaker at distance d, with the nearest at d0, this works out to 2 - d /
                // d0: with d0 = 2, d = 3 gives 0.5, and d = 4 or more gives at most 0, which
                // becomes 0.2. The nearest speaker's 0 is replaced by 0.00001, so its volume lands
                // just above 1 and is clamped to 1. With the user on a speaker, d0 = 0 makes every
                // other volume negative infinity, which becomes 0.2.
                var volume = 1f + ((float)(1.0/originalVectorLen * dist));

                speaker.volume = volume > 1 ? 1 : (volume <= 0 ? 0.2f : volume);
                speaker.volume = (float)Math.Round(speaker.volume, 2);
            }
            if (volumeProcessor != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Channel i is the speaker's position in getSpeakers order, which follows the
                    // stored list order.
                    volumeProcessor.setVolume(i, list[i].volume);
                }
            }
        }

        /// <summary>
        /// Hoe dichter de gebruiker bij een speaker is,hoe luider deze speaker volume afspeelt
        /// </summary>
        public void calculateVolumesProjection()
        {
            if (this.volumeProjectionMode == VolumeProjectionMode.UserMode)
            {
                calculateVolumesUserMode();
                return;
            }
            calculateVolumesSpatialMode();
        }

        public void calculateVolumesUserMode()
        {
            VirtualUser user = getUser();
            if (user == null)
            {
                return;
            }
            Vector2D mid = calculateCentroid();
            if (mid.Length() == 0)
            {
                return;
            }
            var ShortestIndex = getShortestIndex();
            var avgDistanceFromUser = getAverageDistance();
            List<VirtualSpeaker> list = getSpeakers();

            Vector2D longestVector;
            {
                longestVector = user.Position - list[ShortestIndex].Position;
            }
            for (int i = 0; i < list.Count; i++)
            {
                var speakerVector = mid - list[i].Position;
                var userVector = user.Position - list[i].Position;
                // With r the speaker's distance to the centroid and u its distance to the user,
                // this is 2 - u / r, clamped to 0..1 on the next line: with r = 4, any u up to 4
                // gives 1, u = 6 gives 0.5, and u of 8 or more gives 0. A speaker on the centroid
                // has r = 0, which gives negative infinity, or NaN when the user is also there;
                // both end as 0.
                list[i].volume = 1f + (1f/(float)speakerVector.Length() * ((float)speakerVector.Length() - (float)userVector.Length()));
                list[i].volume = list[i].volume > 1 ? 1 : (list[i].volume > 0 ? list[i].volume : 0);
                list[i].volume = (float)Math.Round(list[i].volume, 2);
            }
            if (volumeProcessor != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    volumeProcessor.setVolume(i, list[i].volume);
                }
            }
        }

        public void Dispose()
        {
            if(provider != null)
            {
                // Removes the handler that Initialize added. Once provider is null,
                // setVolumeProcessor returns without storing a processor.
                provider.fftCalculated -= this.updateFFTData;
            }
            this.volumeProcessor = null;
            provider = null;
            speakers = null;
        }
    }
}
