using System;
using System.Diagnostics;

namespace NAudio.Utils
{
    /// <summary>
    /// Ring buffer of float samples addressed by stream time: SetWritePosition and SetReadPosition put
    /// the heads at a time in 100 ns units, turned into a sample position through SampleRate. Reads
    /// give zeroes where no data is held: before the first write, in a gap between writes, or where the
    /// data has been overwritten or cleared.
    /// </summary>
    public class CircularArrayBuffer
    {
        public readonly object lockObject = new object();
        private readonly float[] buffer;
        private long writePosition;
        private long readPosition;
        // The samples held are the positions validStart up to, not including, validEnd.
        private long validStart;
        private long validEnd;

        public CircularArrayBuffer(int bufferLength, int sampleRate)
        {
            buffer = new float[bufferLength];
            SampleRate = sampleRate;
        }

        public double SampleRate { get; set; }

        public long WriteTime
        {
            get { return ToTime(writePosition); }
        }

        public long ReadTime
        {
            get { return ToTime(readPosition); }
        }

        public ulong ReadPosition
        {
            get { return unchecked((ulong)readPosition); }
        }

        public int BufferedSamples
        {
            get
            {
                lock (lockObject)
                {
                    return (int)Math.Max(0, Math.Min(buffer.Length, validEnd - Math.Max(readPosition, validStart)));
                }
            }
        }

        /// <summary>Buffered samples in percent of the buffer length.</summary>
        public float BufferUtilization
        {
            get { return 100f * BufferedSamples / buffer.Length; }
        }

        public long PositionToTime(ulong position)
        {
            return ToTime(unchecked((long)position));
        }

        public ulong TimeToPosition(long time)
        {
            return unchecked((ulong)ToPosition(time));
        }

        private long ToTime(long position)
        {
            return (long)Math.Round(position * 10000000.0 / SampleRate);
        }

        private long ToPosition(long time)
        {
            return (long)Math.Round(time * SampleRate / 10000000.0);
        }

        private int Index(long position)
        {
            long i = position % buffer.Length;
            return (int)(i < 0 ? i + buffer.Length : i);
        }

        /// <summary>Moves the write head to a time; returns how many samples it moved past the last write.</summary>
        public int SetWritePosition(long time)
        {
            lock (lockObject)
            {
                long position = ToPosition(time);
                int jump = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, position - writePosition));
                writePosition = position;
                return jump;
            }
        }

        public void SetReadPosition(long time)
        {
            lock (lockObject)
            {
                readPosition = ToPosition(time);
            }
        }

        /// <summary>
        /// Writes at the write head and advances it. A gap since the last write is filled with zeroes;
        /// a write before the oldest sample held starts the buffer afresh.
        /// </summary>
        public int Write(float[] data, int offset, int count)
        {
            lock (lockObject)
            {
                if (count > buffer.Length)
                {
                    offset += count - buffer.Length;
                    writePosition += count - buffer.Length;
                    count = buffer.Length;
                }
                if (validEnd <= validStart || writePosition < validStart)
                {
                    validStart = validEnd = writePosition;
                }
                for (long p = Math.Max(validEnd, writePosition - buffer.Length); p < writePosition; p++)
                {
                    buffer[Index(p)] = 0;
                }
                for (int i = 0; i < count; i++)
                {
                    buffer[Index(writePosition + i)] = data[offset + i];
                }
                writePosition += count;
                validEnd = Math.Max(validEnd, writePosition);
                validStart = Math.Max(validStart, validEnd - buffer.Length);
                return count;
            }
        }

        /// <summary>
        /// Reads count samples from the read head and advances it. Positions that hold no data read as
        /// zero; returns count when padding with zeroes, otherwise the number of samples held.
        /// </summary>
        public int Read(float[] data, int offset, int count, bool padWithZeroes)
        {
            lock (lockObject)
            {
                int held = 0;
                for (int i = 0; i < count; i++)
                {
                    long p = readPosition + i;
                    if (p >= validStart && p < validEnd)
                    {
                        data[offset + i] = buffer[Index(p)];
                        held++;
                    }
                    else
                    {
                        data[offset + i] = 0;
                    }
                }
                readPosition += count;
                return padWithZeroes ? count : held;
            }
        }

        /// <summary>Writes the head positions to the debug output.</summary>
        public void PostPosition()
        {
            Debug.WriteLine("CircularArrayBuffer read " + readPosition + " write " + writePosition + " buffered " + BufferedSamples);
        }

        /// <summary>Empties the buffer and sets both heads back to position 0.</summary>
        public void Reset()
        {
            lock (lockObject)
            {
                writePosition = readPosition = validStart = validEnd = 0;
            }
        }

        /// <summary>Erases the data; the heads stay where they are.</summary>
        public void Clear()
        {
            lock (lockObject)
            {
                Array.Clear(buffer, 0, buffer.Length);
                validStart = validEnd;
            }
        }
    }
}
