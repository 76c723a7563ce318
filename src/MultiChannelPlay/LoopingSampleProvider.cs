/*
 * Wraps an audio file as a sample provider that starts over from the beginning when it reaches the
 * end, so playback never runs out.
 */
using NAudio;
using NAudio.Wave;

namespace MultiChannelPlay
{
    public class LoopingSampleProvider : ISampleProvider
    {
        public LoopingSampleProvider(string fileName)
        {
            audiofilereader = new AudioFileReader(fileName);
        }

        public WaveFormat WaveFormat
        {
            get { return audiofilereader.WaveFormat; }
        }

        private AudioFileReader audiofilereader;
        /// <summary>
        /// When a read returns nothing, the reader is rewound to position 0 and read again. A
        /// partial read near the end is returned as is, and the wrap happens on the next call. An
        /// empty file still returns 0.
        /// </summary>
        public int Read(float[] buffer, int offset, int count)
        {
            int readBytes = 0;
            readBytes = audiofilereader.Read(buffer, offset, count);
            if (readBytes == 0)
            {
                audiofilereader.Position = 0;
                readBytes = audiofilereader.Read(buffer, offset, count);
            }
            return readBytes;
        }
    }
}
