using System;
using System.IO;
using System.Linq;
using System.Threading;
using DirectShow;
using MultichannelAsioRenderer;
using NAudio.Wave;
using Xunit;
using Renderer = MultichannelAsioRenderer.MultichannelAsioRenderer;

namespace Tests
{
    // The host's part of a graph plays a file through the filter to the stand-in card's WAV file.
    public class PlaybackTests
    {
        private const int Rate = 48000;

        /// <summary>
        /// Plays a stereo file of 440 Hz sines (0.5 left, 0.25 right) through a filter; before runs
        /// while it is paused, during once a second has played. Returns what the card played from
        /// the file's first to its last sounding frame, a sample array per output.
        /// </summary>
        internal static float[][] Play(int seconds, Action<Renderer> before = null, Action<Renderer> during = null)
        {
            string input = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            var format = new WaveFormat(Rate, 16, 2);
            using (var writer = new WaveFileWriter(input, format))
            {
                for (int i = 0; i < Rate * seconds; i++)
                {
                    writer.WriteSample(0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / Rate));
                    writer.WriteSample(0.25f * (float)Math.Sin(2 * Math.PI * 440 * i / Rate));
                }
            }
            var clock = new SystemClock();
            try
            {
                using (var reader = new WaveFileReader(input))
                using (var graph = new TestGraph(clock, input))
                {
                    Assert.Equal(0, graph.Connect(format));
                    Environment.SetEnvironmentVariable("ASIO_STANDIN_WAV", output);
                    before?.Invoke(graph.Filter);
                    graph.Filter.Pause();
                    var delivery = new Thread(() => Host.Deliver(reader, graph.Filter));
                    delivery.Start();
                    long now;
                    clock.GetTime(out now);
                    graph.Filter.Run(now + 2000000);
                    long played = 0;
                    Assert.True(DriverTests.SpinUntil(() => graph.Filter.StreamTime(out played) == 0 && played > 10000000));
                    during?.Invoke(graph.Filter);
                    Assert.True(delivery.Join(20000));
                    graph.Filter.Stop();
                    AudioAdapter.Instance.DisposeDriver();
                }
                Environment.SetEnvironmentVariable("ASIO_STANDIN_WAV", null);

                using (var played = new WaveFileReader(output))
                {
                    Assert.Equal(TestSetup.OutputChannels, played.WaveFormat.Channels);
                    var frames = new System.Collections.Generic.List<float[]>();
                    float[] frame;
                    while ((frame = played.ReadNextSampleFrame()) != null)
                    {
                        frames.Add(frame);
                    }
                    int first = frames.FindIndex(f => f[0] != 0);
                    int last = frames.FindLastIndex(f => f[0] != 0);
                    return Enumerable.Range(0, played.WaveFormat.Channels)
                        .Select(c => frames.Skip(first).Take(last + 1 - first).Select(f => f[c]).ToArray()).ToArray();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("ASIO_STANDIN_WAV", null);
                File.Delete(input);
                File.Delete(output);
            }
        }

        /// <summary>The RMS of one output from a time into what was played, for a length, in seconds.</summary>
        internal static double Rms(float[] samples, double from, double length)
        {
            int start = from < 0 ? samples.Length + (int)(from * Rate) : (int)(from * Rate);
            return Math.Sqrt(samples.Skip(start).Take((int)(length * Rate)).Sum(s => (double)s * s) / (length * Rate));
        }

        [Fact]
        public void AFilePlaysOnTheMappedOutputsAtTheUnlicensedLevel()
        {
            float[][] played = Play(1);
            // Sines of 0.5 and 0.25 at 0.2 (unlicensed) over the second of the file, which the rate
            // matching (BufferedSampleProvider's PID, at most 1%) may stretch or shrink.
            Assert.InRange(played[0].Length, Rate - Rate / 100, Rate + Rate / 100 + 2048);
            Assert.InRange(Rms(played[0], 0, 1), 0.9 * 0.0707, 1.1 * 0.0707);
            Assert.InRange(Rms(played[1], 0, 1), 0.9 * 0.0354, 1.1 * 0.0354);
            Assert.Equal(0, played[2].Sum(s => Math.Abs(s)));
            Assert.Equal(0, played[3].Sum(s => Math.Abs(s)));
        }

        [Fact]
        public void AnOutputWhoseRouteIsRemovedWhilePlayingFallsSilent()
        {
            float[][] played = Play(2, filter => filter.ConnectInputToOutput(0, 2), filter =>
            {
                var matrix = new bool[TestSetup.OutputChannels, 2];
                matrix[0, 0] = true;
                matrix[1, 1] = true;
                Assert.Equal(RendererError.NoError, filter.setChannelMapping(matrix));
            });
            Assert.InRange(Rms(played[2], 0.2, 0.5), 0.9 * 0.0707, 1.1 * 0.0707);
            Assert.Equal(0, played[2].Skip(played[2].Length - Rate / 2).Sum(s => Math.Abs(s)));
            Assert.InRange(Rms(played[0], -0.5, 0.5), 0.9 * 0.0707, 1.1 * 0.0707);
        }

        [Fact]
        public void ANegativeBalanceLowersTheRightOutputsAndAPositiveOneTheLeft()
        {
            float[][] played = Play(2, filter => filter.put_Balance(-2000), filter => filter.put_Balance(2000));
            // 0.8^10 = 0.107 of the 0.0707 left and 0.0354 right levels. The first balance is the first
            // change to the right gain, so it holds from the first frame; the second reaches the card
            // at about 0.85 s of what was played, as the filter runs ahead of it, and then ramps.
            Assert.InRange(Rms(played[0], 0.1, 0.5), 0.9 * 0.0707, 1.1 * 0.0707);
            Assert.InRange(Rms(played[1], 0.1, 0.5), 0.9 * 0.0038, 1.1 * 0.0038);
            Assert.InRange(Rms(played[0], -0.35, 0.35), 0.9 * 0.0076, 1.1 * 0.0076);
            Assert.InRange(Rms(played[1], -0.35, 0.35), 0.9 * 0.0354, 1.1 * 0.0354);
        }
    }
}
