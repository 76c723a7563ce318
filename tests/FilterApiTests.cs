/*
 * Drives the filter's COM API on a connected stereo graph. It covers routing as a bool matrix
 * indexed [output, input], per-output and master volumes, and IBasicAudio volume and balance. It
 * also covers buffer figures and audio delay, and routing and volumes being stored and restored
 * for the same source file. Gains ramp as audio plays, so volume checks poll with
 * DriverTests.SpinUntil through the Volume helper. A test that turns registry persistence off
 * turns it back on in finally.
 */
using System;
using System.IO;
using MultichannelAsioRenderer;
using NAudio.Wave;
using Sonic;
using Xunit;

namespace Tests
{
    // The filter's COM API on a filter connected to a stereo format and the stand-in card.
    public class FilterApiTests
    {
        [Fact]
        public void RoutingIsSetAndReadAsAnOutputByInputMatrix()
        {
            using (var graph = new TestGraph())
            {
                Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
                var matrix = new bool[TestSetup.OutputChannels, 2];
                matrix[0, 1] = true;
                matrix[3, 0] = true;
                Assert.Equal(RendererError.NoError, graph.Filter.setChannelMapping(matrix));
                // Arguments are (input, output), the reverse of the matrix order: this sets [2, 1]
                // and clears [3, 0].
                Assert.Equal(RendererError.NoError, graph.Filter.ConnectInputToOutput(1, 2));
                Assert.Equal(RendererError.NoError, graph.Filter.DisconnectInputFromOutput(0, 3));

                bool[,] read;
                Assert.Equal(RendererError.NoError, graph.Filter.getChannelMapping(out read));
                Assert.True(read[0, 1] && read[2, 1]);
                Assert.False(read[3, 0] || read[0, 0] || read[1, 1]);

                // A stereo source has inputs 0 and 1 only, and an output index equal to the output
                // count is one past the end.
                Assert.Equal(RendererError.InvalidInputChannel, graph.Filter.ConnectInputToOutput(2, 0));
                Assert.Equal(RendererError.InvalidOutputChannel, graph.Filter.DisconnectInputFromOutput(0, TestSetup.OutputChannels));
            }
        }

        [Fact]
        public void OutputAndMasterVolumesReachTheVolumeProcessor()
        {
            using (var graph = new TestGraph())
            {
                Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
                Assert.Equal(RendererError.NoError, graph.Filter.setOutputVolumes(new[] { 1f, 0.5f, 1f, 0.25f }));
                // The gains ramp as audio passes, on the outputs that have an input.
                Assert.True(DriverTests.SpinUntil(() => Math.Abs(Volume(graph, 1) - 0.5f) < 0.01f));

                // The array must have one value per output; four were accepted above, and two are
                // refused.
                Assert.Equal(RendererError.InvalidOutputChannelCount, graph.Filter.setOutputVolumes(new[] { 1f, 1f }));
                Assert.Equal(RendererError.NoError, graph.Filter.setMasterVolume(0.75f));
                float master;
                graph.Filter.getMasterVolume(out master);
                Assert.Equal(0.75f, master);
            }

            // Without registry persistence the master volume is full, not silent.
            using (var graph = new TestGraph())
            {
                // Turned off before Connect, so the connection has no stored master volume to
                // load.
                graph.Filter.setRegistryPersistence(false);
                try
                {
                    Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
                    Assert.Equal(1f, graph.Filter.Data.Volumes.MasterVolume);
                }
                finally
                {
                    graph.Filter.setRegistryPersistence(true);
                }
            }
        }

        [Fact]
        public void BasicAudioVolumeAndBalanceSetTheRendererGains()
        {
            using (var graph = new TestGraph())
            {
                Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
                int volume, balance;
                // -1000 is expected to give a master gain of 0.349, and 0 reads back exactly as 0.
                Assert.Equal(COMHelper.S_OK, graph.Filter.put_Volume(-1000));
                Assert.Equal(0.349f, graph.Filter.MasterVolume, 3);
                graph.Filter.get_Volume(out volume);
                // The gain is kept to three decimals, so the value read back is within a few units.
                Assert.InRange(volume, -1005, -995);
                Assert.Equal(COMHelper.S_OK, graph.Filter.put_Volume(0));
                graph.Filter.get_Volume(out volume);
                Assert.Equal(0, volume);

                // A negative balance leaves the left gain at 1 and lowers the right, here to
                // 0.107.
                Assert.Equal(COMHelper.S_OK, graph.Filter.put_Balance(-2000));
                Assert.Equal(1f, graph.Filter.LeftVolume);
                Assert.Equal(0.107f, graph.Filter.RightVolume, 3);
                graph.Filter.get_Balance(out balance);
                Assert.InRange(balance, -2005, -1995);
                // Positive balances read back within the same five units.
                graph.Filter.put_Balance(1000);
                graph.Filter.get_Balance(out balance);
                Assert.InRange(balance, 995, 1005);
                graph.Filter.put_Balance(0);
                graph.Filter.get_Balance(out balance);
                Assert.Equal(0, balance);
            }
        }

        [Fact]
        public void BufferFiguresAndDelayAreReported()
        {
            using (var graph = new TestGraph())
            {
                // Before a connection nothing is buffered.
                Assert.Equal(0f, graph.Filter.GetBufferDuration());
                Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
                int length;
                Assert.Equal(RendererError.NoError, graph.Filter.GetBufferLength(out length));
                // The length is in samples, 48 per millisecond at 48000 Hz.
                Assert.Equal(48 * graph.Filter.GetBufferSizeMs(), length);
                Assert.Equal(512, graph.Filter.GetAudioDeviceBufferSize());
                // 1 is AM_FILTER_MISC_FLAGS_IS_RENDERER, which tells the DirectShow graph that
                // this filter renders.
                Assert.Equal(1, graph.Filter.GetMiscFlags());
                graph.Filter.SetAudioDelay(500);
                Assert.Equal(500, graph.Filter.GetAudioDelay());
                graph.Filter.SetAudioDelay(0);
                // The average utilization is a percentage.
                Assert.InRange(graph.Filter.GetBufferAvgUtilization(), 0f, 100f);

                // Removing the filter from its graph is enough to make buffer queries fail.
                graph.Graph.RemoveFilter(graph.Filter);
                Assert.Equal(RendererError.RendererNotInitialized, graph.Filter.GetBufferLength(out length));
            }
        }

        [Fact]
        public void RoutingAndVolumesComeBackForTheSameSourceAndConfiguration()
        {
            // A new temporary file name each run, so no settings stored by earlier runs match this
            // source.
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            var format = new WaveFormat(44100, 16, 2);
            using (var first = new TestGraph(null, source))
            {
                Assert.Equal(0, first.Connect(format));
                // Set on explicitly, so this test does not depend on how another test left it.
                first.Filter.setRegistryPersistence(true);
                var matrix = new bool[TestSetup.OutputChannels, 2];
                matrix[2, 0] = true;
                matrix[3, 1] = true;
                first.Filter.setChannelMapping(matrix);
                first.Filter.setOutputVolume(2, 0.5f);
            }
            // A second graph on the same source and format must load what the first one stored.
            using (var second = new TestGraph(null, source))
            {
                Assert.Equal(0, second.Connect(format));
                bool[,] read;
                second.Filter.getChannelMapping(out read);
                Assert.True(read[2, 0] && read[3, 1]);
                Assert.False(read[0, 0] || read[1, 1]);
                // The stored gain is reached by ramping, hence the poll.
                Assert.True(DriverTests.SpinUntil(() => Math.Abs(Volume(second, 2) - 0.5f) < 0.01f));
            }
        }

        private static float Volume(TestGraph graph, int channel)
        {
            float volume;
            // The return code is not checked; only the volume is used.
            graph.Filter.getOutputVolume(channel, out volume);
            return volume;
        }
    }
}
