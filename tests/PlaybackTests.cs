using System;
using System.IO;
using System.Threading;
using DirectShow;
using MultichannelAsioRenderer;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // The host's part of a graph plays a file through the filter to the stand-in card's WAV file.
    public class PlaybackTests
    {
        [Fact]
        public void AFilePlaysOnTheMappedOutputsAtTheUnlicensedLevel()
        {
            string input = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            var format = new WaveFormat(48000, 16, 2);
            using (var writer = new WaveFileWriter(input, format))
            {
                for (int i = 0; i < 48000; i++)
                {
                    writer.WriteSample(0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / 48000));
                    writer.WriteSample(0.25f * (float)Math.Sin(2 * Math.PI * 880 * i / 48000));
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
                    graph.Filter.Pause();
                    var delivery = new Thread(() => Host.Deliver(reader, graph.Filter));
                    delivery.Start();
                    long now;
                    clock.GetTime(out now);
                    graph.Filter.Run(now + 2000000);
                    Assert.True(delivery.Join(20000));
                    graph.Filter.Stop();
                    AudioAdapter.Instance.DisposeDriver();
                }
                Environment.SetEnvironmentVariable("ASIO_STANDIN_WAV", null);

                using (var played = new WaveFileReader(output))
                {
                    Assert.Equal(TestSetup.OutputChannels, played.WaveFormat.Channels);
                    var rms = new double[played.WaveFormat.Channels];
                    int frames = 0;
                    float[] frame;
                    while ((frame = played.ReadNextSampleFrame()) != null)
                    {
                        for (int c = 0; c < frame.Length; c++)
                        {
                            rms[c] += frame[c] * frame[c];
                        }
                        frames++;
                    }
                    // Sines of 0.5 and 0.25 at 0.2 (unlicensed) over about a second of the file.
                    double seconds = frames / 48000.0;
                    Assert.InRange(Math.Sqrt(rms[0] / 48000), 0.9 * 0.0707, 1.1 * 0.0707);
                    Assert.InRange(Math.Sqrt(rms[1] / 48000), 0.9 * 0.0354, 1.1 * 0.0354);
                    Assert.Equal(0, rms[2]);
                    Assert.Equal(0, rms[3]);
                    Assert.True(seconds > 1.0);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("ASIO_STANDIN_WAV", null);
                File.Delete(input);
                File.Delete(output);
            }
        }
    }
}
