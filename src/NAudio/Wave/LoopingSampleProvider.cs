/*
 * Wraps an AudioFileReader opened on the given file and rewinds it to the start whenever it runs
 * out, so reads keep returning data.
 */
namespace NAudio.Wave
{
    public class LoopingSampleProvider : ISampleProvider
    {
        AudioFileReader audiofilereader;
        public bool CanStream { get; set; }

        public LoopingSampleProvider(string fileName)
        {
            audiofilereader = new AudioFileReader(fileName);
        }

        public WaveFormat WaveFormat { get 
            { return audiofilereader.WaveFormat; } 
            set 
            { audiofilereader.WaveFormat = value; }
        }
        public int Read(float[] buffer, int offset, int count)
        {
            int retVal = 0;

            retVal = audiofilereader.Read(buffer, offset, count);
            // Only a read of 0 causes a rewind. A short last read is returned as it is, and the
            // next call then starts again from position 0.
            if(retVal == 0)
            {
                audiofilereader.Position = 0;
                retVal = audiofilereader.Read(buffer, offset, count);
            }
            return retVal;
        }

        /// <summary>
        /// Disposes the reader, which closes the file.
        /// </summary>
        public void Dispose()
        {
            audiofilereader.Dispose();
        }
    }
}
