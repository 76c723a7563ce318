// Stand-in for an ASIO sound card and its driver, as NAudio's AsioOut drives it: these machines have
// no sound card. The card is named by ASIO_STANDIN_DRIVER (default "Stand-in ASIO Card"), has
// ASIO_STANDIN_CHANNELS outputs (default 8) and a buffer of ASIO_STANDIN_BUFFER frames (default 512).
// While playing it pulls one buffer per buffer period in real time and writes what it plays to the
// WAV file that ASIO_STANDIN_WAV names (no file when unset).
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.Wave.Asio;

namespace NAudio.Wave
{
    public class AsioOut : IDisposable
    {
        /// <summary>
        /// Fixed list of rates that InitRecordAndPlayback accepts; NAudio instead asks the
        /// installed driver whether it can run at the requested rate.
        /// </summary>
        private static readonly int[] sampleRates = { 8000, 11025, 16000, 22050, 24000, 32000, 44100, 48000, 88200, 96000, 176400, 192000 };

        private readonly object bufferLock = new object();
        private IWaveProvider provider;
        private WaveFileWriter writer;
        private byte[] buffer;
        private Thread thread;
        private volatile PlaybackState playbackState = PlaybackState.Stopped;

        public AsioOut(string driverName)
        {
            if (driverName != Setting("ASIO_STANDIN_DRIVER", "Stand-in ASIO Card"))
            {
                throw new ArgumentException("Driver not found: " + driverName);
            }
            int channels, frames;
            int.TryParse(Setting("ASIO_STANDIN_CHANNELS", "8"), out channels);
            int.TryParse(Setting("ASIO_STANDIN_BUFFER", "512"), out frames);
            Driver = new AsioDriverExt(channels > 0 ? channels : 8, frames > 0 ? frames : 512);
        }

        /// <summary>
        /// Always true in this stub; NAudio reports support only when at least one ASIO driver is
        /// installed.
        /// </summary>
        public static bool isSupported()
        {
            return true;
        }

        /// <summary>
        /// Gives the one name from ASIO_STANDIN_DRIVER or its default, where NAudio lists the
        /// drivers registered on the machine.
        /// </summary>
        public static string[] GetDriverNames()
        {
            return new[] { Setting("ASIO_STANDIN_DRIVER", "Stand-in ASIO Card") };
        }

        private static string Setting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public AsioDriverExt Driver { get; private set; }

        public int DriverOutputChannelCount
        {
            get { return Driver.OutputChannelCount; }
        }

        public PlaybackState PlaybackState
        {
            get { return playbackState; }
        }

        /// <summary>Average time the provider took to deliver one buffer, in 100 ns units.</summary>
        public long AvgReadTime { get; private set; }

        /// <summary>
        /// recordChannels and recordOnlySampleRate are ignored and nothing is ever recorded; NAudio
        /// sets up input channels for them and treats a null waveProvider as record-only, while a
        /// null one throws here.
        /// </summary>
        public void InitRecordAndPlayback(IWaveProvider waveProvider, int recordChannels, int recordOnlySampleRate)
        {
            if (provider != null)
            {
                throw new InvalidOperationException("Already initialised this instance of AsioOut - dispose and create a new instance");
            }
            WaveFormat format = waveProvider.WaveFormat;
            if (format.Channels > Driver.OutputChannelCount)
            {
                throw new ArgumentException("The driver has " + Driver.OutputChannelCount + " output channels, not " + format.Channels);
            }
            if (Array.IndexOf(sampleRates, format.SampleRate) < 0)
            {
                throw new ArgumentException("SampleRate " + format.SampleRate + " not supported");
            }
            provider = waveProvider;
            buffer = new byte[Driver.CurrentBufferSize * format.BlockAlign];
            string file = Environment.GetEnvironmentVariable("ASIO_STANDIN_WAV");
            if (!string.IsNullOrEmpty(file))
            {
                writer = new WaveFileWriter(file, format);
            }
        }

        public void Play()
        {
            if (provider == null)
            {
                throw new InvalidOperationException("Must call InitRecordAndPlayback first");
            }
            playbackState = PlaybackState.Playing;
            if (thread == null)
            {
                thread = new Thread(BufferSwitchLoop) { IsBackground = true, Name = "ASIO stand-in", Priority = ThreadPriority.Highest };
                thread.Start();
            }
        }

        public void Pause()
        {
            if (playbackState == PlaybackState.Playing)
            {
                playbackState = PlaybackState.Paused;
            }
        }

        /// <summary>
        /// This stub has no PlaybackStopped event, so stopping raises none, unlike NAudio's
        /// AsioOut.
        /// </summary>
        public void Stop()
        {
            playbackState = PlaybackState.Stopped;
            Thread t = thread;
            if (t != null && t != Thread.CurrentThread)
            {
                t.Join();
            }
            thread = null;
        }

        /// <summary>Silences the buffer that is being played.</summary>
        public void ClearBuffer()
        {
            lock (bufferLock)
            {
                if (buffer != null)
                {
                    Array.Clear(buffer, 0, buffer.Length);
                }
            }
        }

        public void ShowControlPanel()
        {
            // Prints a line to the console; NAudio's AsioOut opens the driver's own control panel.
            Console.WriteLine("ASIO stand-in control panel: " + GetDriverNames()[0] + ", " + Driver.OutputChannelCount
                + " outputs, " + Driver.CurrentBufferSize + " frames per buffer");
        }

        public void Dispose()
        {
            Stop();
            lock (bufferLock)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
            Driver = null;
        }

        /// <summary>
        /// What the driver's buffer switch does: each buffer period, one buffer is taken from the
        /// provider and played; the sample position and time stamp advance with it.
        /// </summary>
        private void BufferSwitchLoop()
        {
            AsioDriverExt driver = Driver;
            int frames = driver.CurrentBufferSize;
            double periodTicks = (double)frames * Stopwatch.Frequency / provider.WaveFormat.SampleRate;
            var clock = Stopwatch.StartNew();
            double due = 0;
            int buffers = 0;
            while (playbackState != PlaybackState.Stopped)
            {
                long wait = (long)((due - clock.ElapsedTicks) * 1000 / Stopwatch.Frequency);
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                    continue;
                }
                due = Math.Max(due, clock.ElapsedTicks - periodTicks) + periodTicks;
                if (playbackState != PlaybackState.Playing)
                {
                    continue;
                }
                long readStart = clock.ElapsedTicks;
                lock (bufferLock)
                {
                    int read;
                    try
                    {
                        read = provider.Read(buffer, 0, buffer.Length);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("ASIO stand-in: playback stopped: " + e.Message);
                        playbackState = PlaybackState.Stopped;
                        break;
                    }
                    // A short or empty read is padded with silence and playback goes on; NAudio's
                    // AsioOut, with AutoStop left on, stops when a read returns nothing.
                    Array.Clear(buffer, Math.Max(read, 0), buffer.Length - Math.Max(read, 0));
                    AvgReadTime = (AvgReadTime + (clock.ElapsedTicks - readStart) * 10000000 / Stopwatch.Frequency) / 2;
                    if (writer != null)
                    {
                        writer.Write(buffer, 0, buffer.Length);
                        if (++buffers % 10 == 0)
                        {
                            writer.Flush();
                        }
                    }
                }
                driver.Driver.BufferPlayed(frames);
            }
            lock (bufferLock)
            {
                writer?.Flush();
            }
        }
    }
}

namespace NAudio.Wave.Asio
{
    public struct Asio64Bit
    {
        public uint hi;
        public uint lo;
    }

    public class AsioDriverExt
    {
        internal AsioDriverExt(int outputChannels, int bufferSize)
        {
            OutputChannelCount = outputChannels;
            CurrentBufferSize = bufferSize;
            Driver = new AsioDriver();
        }

        public AsioDriver Driver { get; }

        /// <summary>Frames per buffer.</summary>
        public int CurrentBufferSize { get; }

        public int OutputChannelCount { get; }
    }

    public class AsioDriver
    {
        private long samplePosition;
        private long timeStampNs;

        internal void BufferPlayed(int frames)
        {
            long now = (long)(Stopwatch.GetTimestamp() * (1000000000.0 / Stopwatch.Frequency));
            lock (this)
            {
                samplePosition += frames;
                timeStampNs = now;
            }
        }

        /// <summary>Frames played so far and the system time (ns) at which the last buffer started.</summary>
        public void GetSamplePosition(out long samplePos, ref Asio64Bit timeStamp)
        {
            lock (this)
            {
                samplePos = samplePosition;
                timeStamp.hi = (uint)(timeStampNs >> 32);
                timeStamp.lo = (uint)timeStampNs;
            }
        }
    }
}
