/*
 * Holds float samples in a time-indexed circular buffer that a writer fills through AddSamples and
 * the audio output pulls through Read. While a full pause is in effect, Read outputs silence.
 * Otherwise, on the first read after a resync, it moves the read position to the renderer's stream
 * time minus the sound card latency, then copies samples out of the buffer. The first block after
 * a resync is faded in, and the block read while the renderer reports paused is faded out. That
 * fade-out sets paddingFinished and re-arms fullPause, firstRead and firstSync, so the next resume
 * starts again with a resync and a fade-in.
 */
using System;
using System.IO;

using NAudio.Wave;
using NAudio.Utils;

using Utilities;
using AudioAdapter = MultichannelAsioRenderer.AudioAdapter;

namespace NAudio.Wave
{
    public class BufferedSampleProvider : IDSPSampleProvider
    {
        /// <summary>
        /// PaddingFinished is an event fired from the read routine
        /// and tells the sender that padding is done after a pause
        /// Both senders and receivers may cause one of these events
        /// </summary>
        public ManagedManualResetEvent paddingFinished = new ManagedManualResetEvent(false);
        /// <summary>
        /// Holds the samples indexed by time; every position, time and sample-rate query below is
        /// handed to it, and it is created only in the constructor.
        /// </summary>
        private CircularArrayBuffer circularBuffer;
        private WaveFormat waveFormat;
        private IRendererData rendererData;

        // object for lock()s
        public Object lockObj = new Object();

        /// <summary>
        /// Set again after a pause fade-out, so the first block read after resuming gets the
        /// fade-in.
        /// </summary>
        private bool firstRead = true;

        /// <summary>
        /// Returns the timing and smoothing state to its start values (write stamp 0, speed 1,
        /// moving average cleared) without touching the buffered samples.
        /// </summary>
        public void ResetStartTimes()
        {
            tsWriteStart = 0;
            tsStart = 0;
            movingAvg.Reset();
            AvgReadTime = 0;
            Speed = 1;
            OutOfSyncTime = 0;
            lastR1 = 0;
            lastAbsoluteError = 0;
        }

        /// <summary>
        /// Extrapolates the buffer's write time by the stream time elapsed since the last
        /// AddSamples: buffer write time 1000, last write at stream time 500 and now 520 gives
        /// 1020. Returns -1 until a write has stamped tsWriteStart, and again after ResetStartTimes
        /// or ResetEstimator.
        /// </summary>
        public long WriteTime
        {
            get
            {
                long streamTime;
                Data.Renderer.StreamTime(out streamTime);
                if (tsWriteStart > 0)
                {
                    return circularBuffer.WriteTime + streamTime - tsWriteStart;
                }
                else
                     return -1;
            }
        }

        public long ReadTime
        {
            get
            {
                return circularBuffer.ReadTime;
            }
        }

        public ulong ReadPosition
        {
            get
            {
                return circularBuffer.ReadPosition;
            }
        }

        public long PositionToTime(ulong pos)
        {
            return circularBuffer.PositionToTime(pos);
        }

        public ulong TimeToPosition(long time)
        {
            return circularBuffer.TimeToPosition(time);
        }

        public long StreamTime
        {
            get
            {
                return streamTime;
            }
        }

        public long tsStart = 0;
        public long tsWriteStart = 0;


        public long interpolatedTime = 0;
        public long streamTime = 0;

        /// <summary>
        /// Static, so one writer is shared by all instances; it is opened only when
        /// UtilityFunctions.IsDebug() is true.
        /// </summary>
        public static StreamWriter file = null;

        public double OutputTime = 0;
        public double InputTime = 0;
        public double ReadTimeInterval = 0;
        public double ReadDrift = 0;
        public double InputDistance = 0;
        public double OutputDistance = 0;
        public long counter = 0;

        /// <summary>
        /// Constructed with 20; cleared by ResetStartTimes and by every Read made during a full
        /// pause.
        /// </summary>
        public MovingAverage movingAvg = new MovingAverage(20);

        public double driftFactor { get; set; } = 1;
        public double Estimate { get; set; } = 1;

        public long syncOffset = 0;

        public PidController pid = new PidController(0.0000001, 0, 0.00001, 0.01, -0.01);
        public double OldSampleRate { get; set; } = 0;

        public double lastR1 { get; set; } = 0;
        public double lastR2 { get; set; } = 0;
        public double lastR3 { get; set; } = 0;

        public double lastAbsoluteError { get; set; } = 0;

        public double lastReadTime { get; set; } = 0;
        public double lastStreamTime { get; set; } = 0;
        public double lastClockTime { get; set; } = 0;


        public double AvgDrift { get; set; } = 0;
        public double AvgError { get; set; } = 0;
        public double AvgReadTime { get; set; } = 0;

        public double OutOfSyncTime { get; set; } = 0;

        public long avgReadDrift = 0;

        // trigger for full pause
        // set when the renderer is paused and the pause buffer has been played out
        private bool fullPause = true;

        // flag to signal a resync with audio card after paused buffer has been played out
        private bool firstSync = true;


        #region Properties

        public override IRendererData Data
        {
            get { return this.rendererData; }
        }

        public double Speed { get; set; } = 1f;
        public double CurrentRate { get; set; } = 1f;

        public bool padOut
        {
            get;
            set;
        }

        public bool ReadFully { get; set; }

        /// <summary>
        /// The length of the buffer
        /// </summary>
        public int BufferLength { get; set; }

        /// <summary>
        /// Free space in the circular buffer
        /// </summary>
        public int SamplesAvailable { get { return BufferLength - this.BufferedSamples; } }

        /// <summary>
        /// The duration of the buffer
        /// </summary>
        public TimeSpan BufferDuration
        {
            // BufferLength counts interleaved samples over all channels, so the rate is multiplied
            // by the channel count: 96000 samples at 48000 Hz stereo is 1 second.
            get
            {
                return TimeSpan.FromSeconds(
                    (double)BufferLength / 
                    (waveFormat.SampleRate * waveFormat.Channels));
            }
            set
            {
                // Truncates toward zero and only updates BufferLength; the circular buffer made in
                // the constructor is not resized here.
                BufferLength = (int)(value.TotalSeconds * waveFormat.SampleRate * waveFormat.Channels);
            }
        }

        public bool DiscardOnBufferOverflow
        {
            get;
            set;
        }

        /// <summary>
        /// The number of buffered samples
        /// </summary>
        public int BufferedSamples
        {
            get
            {
                // Reports 0 rather than failing when there is no circular buffer.
                return circularBuffer != null ? circularBuffer.BufferedSamples : 0;
            }
        }

        /// <summary>
        /// Buffered Duration
        /// </summary>
        public TimeSpan BufferedDuration
        {
            get
            {
                return TimeSpan.FromSeconds(
                    (double)BufferedSamples / 
                    (waveFormat.SampleRate * waveFormat.Channels));
            }
        }

        /// <summary>
        /// WaveFormat
        /// </summary>
        public override WaveFormat WaveFormat
        {
            get
            {
                return waveFormat;
            }

            set
            {
                this.waveFormat = value;
            }
        }

        public float BufferUtilization
        {
            get {
                // -1 marks the absence of a circular buffer, since a real utilization value is
                // never negative.
                if (circularBuffer != null)
                     return circularBuffer.BufferUtilization;
                else
                     return -1;
            }
        }

        #endregion

        /// <summary>
        /// Creates a new buffered sample provider
        /// </summary>
        /// <param name="bufferLength">length of the circular buffer</param>
        /// <param name="sampleRate">sample rate</param>
        /// <param name="numberOfOutputChannels">number of output channels</param>
        /// <param name="data">renderer data, holds renderer specific data</param>
        /// <param name="number">renderer number</param>
        public BufferedSampleProvider(int bufferLength, int sampleRate, int numberOfOutputChannels, IRendererData data, int number)
        {
            // The buffer is sized in samples at the given rate; the wave format is always 32-bit
            // float with the requested output channel count.
            circularBuffer = new CircularArrayBuffer(bufferLength, sampleRate);
            waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, numberOfOutputChannels);
            rendererData = data;
            BufferLength = bufferLength;
            DiscardOnBufferOverflow = true;
            ReadFully = false;

            // Only the first instance that finds the static writer null opens it; if opening
            // throws, the writer stays null and no debug output is written.
            if (UtilityFunctions.IsDebug())
            {
                try
                {
                    if (file == null)
                        file = new StreamWriter(@"D:\Channels.txt");
                    file.AutoFlush = true;
                }
                catch (Exception)
                {
                    file = null;
                }
            }

        }

        /// <summary>
        /// Sets the wave format after construction
        /// </summary>
        /// <param name="waveFormat">WaveFormat</param>
        public void SetWaveFormat(WaveFormat waveFormat)
        {
            this.waveFormat = waveFormat;
        }

        /// <summary>
        /// Add samples to the circular buffer
        /// </summary>
        /// <param name="buffer">buffer containing samples to add</param>
        /// <param name="offset">offset within this buffer</param>
        /// <param name="count">number of samples to add</param>
        public void AddSamples(float[] buffer, int offset, int count)
        {
            // Stamps the stream time of this write before storing the samples; WriteTime
            // extrapolates from this stamp.
            long streamTime;
            Data.Renderer.StreamTime(out streamTime);
            tsWriteStart = streamTime;

            circularBuffer.Write(buffer, offset, count);
        }

        public int SetWritePosition(long time)
        {
            return circularBuffer.SetWritePosition(time);
        }

        public void SetReadPosition(long time)
        {
            circularBuffer.SetReadPosition(time);
        }

        public void SetSampleRate(double sr)
        {
            circularBuffer.SampleRate = sr;
        }

        public double SampleRate
        {
            get
            {
                return circularBuffer.SampleRate;
            }
        }

        /// <summary>
        /// The next Read made while not fully paused realigns the read position to stream time
        /// minus sound card latency before copying.
        /// </summary>
        public void SetResyncOnNextRead()
        {
            firstSync = true;
        }

        public void PostPosition()
        {
            if (circularBuffer != null)
                circularBuffer.PostPosition();
        }

        /// <summary>
        /// Scales the block in place with a linear ramp one millisecond long, measured in
        /// interleaved samples. On fade-in, samples past the ramp keep full level; on fade-out,
        /// they become zero. At 48000 Hz fadeSamples is 48, so sample 24 is scaled by 24/48 = 0.5
        /// in either direction.
        /// </summary>
        public void PadBuffer(float[] buffer, int offset, int count, bool fadeIn)
        {
            int fadeSamples = this.WaveFormat.SampleRate / 1000; // 1 ms

            if (fadeSamples > count)
            {
                fadeSamples = count;
            }

            if (fadeSamples > count)
            {
                fadeSamples = count;
            }

            if (fadeIn)
            {
                for (int cnt = 0; cnt < count; cnt++)
                {
                    float factor = (float)(1.0 / fadeSamples) * cnt;

                    if (factor > 1)
                        factor = 1;

                    buffer[cnt + offset] = buffer[cnt + offset] * factor;
                }
            }
            else
            {
                for (int cnt = 0; cnt < count; cnt++)
                {
                    float factor = (float)(1.0 / fadeSamples) * (fadeSamples - cnt);

                    if (factor < 0)
                        factor = 0;

                    buffer[cnt + offset] = buffer[cnt + offset] * factor;
                }
            }
        }

        /// <summary>
        /// Clears the estimator accumulators and both start stamps and sets Estimate back to 1;
        /// unlike ResetStartTimes it leaves Speed and the moving average alone.
        /// </summary>
        public void ResetEstimator()
        {
            OutputTime = 0;
            InputTime = 0;
            ReadTimeInterval = 0;
            ReadDrift = 0;
            tsStart = 0;
            tsWriteStart = 0;
            Estimate = 1;
        }

        /// <summary>
        /// Read then returns silence until the renderer reports that it is running again.
        /// </summary>
        public void SetFullPause() {
            fullPause = true;
        }

        /// <summary>
        /// Read from this provider, pads with zeroes while fully paused
        /// </summary>
        /// <param name="buffer">Buffer to read into</param>
        /// <param name="offset">Offset within the buffer</param>
        /// <param name="count">number of samples to read</param>
        /// <returns>number of samples read</returns>
        public override int Read(float[] buffer, int offset, int count)
        {
            // Without a renderer the requested range is zeroed and count is still reported, so the
            // caller keeps pulling.
            if (Data.Renderer == null)
            {
                for (int n = offset; n < offset + count; n++)
                    buffer[n] = 0;
                return count;
            }

            // Counts requested samples since the last ClearBuffer, including the silent blocks
            // output while fully paused.
            counter += count;

            bool rendererPaused = Data.Renderer.Paused;

            // if renderer starts to run, clear fullpause flag
            if (!rendererPaused)
            {
                // A running renderer ends any full pause and resets paddingFinished, so waiters
                // block until the next pause fade-out completes.
                fullPause = false;
                paddingFinished.Reset();
            }

            // risky, but seems to be necessary to avoid races
            long streamTime;
            // Sampled once per call, so the resync target and the drift figure below both use the
            // same instant.
            Data.Renderer.StreamTime(out streamTime);

            // During a full pause the whole range is zeroed and the full count is still returned,
            // so the output keeps pulling.
            if (fullPause)
            {
                movingAvg.Reset();

                for (int i = offset; i < (offset + count); i++)
                {
                    buffer[i] = 0;
                }
                tsStart = AudioAdapter.Instance.DeviceTime;
                return count;
            }

            if (circularBuffer != null)
            {
                // Aligns reading with what the sound card is playing now, which is the stream time
                // minus its latency. This happens on the first read after construction, after each
                // pause fade-out, and after SetResyncOnNextRead.
                if (firstSync)
                {
                    SetReadPosition(streamTime - AudioAdapter.Instance.SoundCardLatency);
                    AudioAdapter.Instance._LOGSRV.SendString("BufferedSampleProvider Resync: " + (streamTime - AudioAdapter.Instance.SoundCardLatency));
                    tsStart = AudioAdapter.Instance.DeviceTime;
                    firstSync = false;
                }
                circularBuffer.Read(buffer, offset, count, true);

                tsStart = AudioAdapter.Instance.DeviceTime;

                // Smooths the difference between buffer read time and stream time by averaging it
                // with the previous value in integer arithmetic: previous 10 and current 20 give
                // 15. A value of exactly 0 restarts the average from the current difference.
                if (avgReadDrift == 0)
                    avgReadDrift = ReadTime - streamTime;
                else
                    avgReadDrift = (avgReadDrift + (ReadTime - streamTime)) / 2;

                if (firstRead)
                {
                    firstRead = false;
                    PadBuffer(buffer, offset, count, true);
                }

                // The block read while the renderer reports paused is the last one before silence.
                // It is faded out, paddingFinished is signalled, and the flags make the following
                // reads silent and the next resume resync and fade in.
                if (rendererPaused)
                {
                    PadBuffer(buffer, offset, count, false);

                    paddingFinished.Set();

                    fullPause = true;
                    firstRead = true;
                    firstSync = true;
                    tsStart = AudioAdapter.Instance.DeviceTime;
                }
            }
            return count;
        }

        /// <summary>
        /// Empties the circular buffer under its own lock and resets counter. While the renderer
        /// runs, paddingFinished is set, so anything waiting on it is released.
        /// </summary>
        public void ClearBuffer()
        {
            lock (circularBuffer.lockObject)
            {
                counter = 0;

                if (circularBuffer != null)
                {
                    circularBuffer.Reset();
                }

                if (!Data.Renderer.Paused)
                {
                    paddingFinished.Set();
                }
            }
        }

        public void Erase()
        {
            circularBuffer.Clear();
        }

        /// <summary>
        /// Drops the renderer data and disposes the padding event; a later call finds the event
        /// null and skips it.
        /// </summary>
        public void Dispose()
        {
            this.rendererData = null;

            if (paddingFinished != null)
            {
                paddingFinished.Dispose();
                paddingFinished = null;
            }
        }

        /// <summary>
        /// The finalizer runs the same cleanup as Dispose.
        /// </summary>
        ~BufferedSampleProvider()
        {
            Dispose();
        }
     }
}
