using System.Linq;
using MultichannelAsioRenderer;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    // Driver choice through the filter's API, the output adapter and the stand-in card.
    public class DriverTests
    {
        [Fact]
        public void TheStandInCardIsListedAndSelectedWithItsChannelCount()
        {
            using (var graph = new TestGraph())
            {
                Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
                Assert.Contains(TestSetup.Driver, graph.Filter.getDriverNames());
                Assert.Equal(TestSetup.Driver, AudioAdapter.Instance.DriverName);
                Assert.Equal(TestSetup.OutputChannels, graph.Filter.getOutputChannelCount());
                Assert.Equal(48000, graph.Filter.getOutputWaveFormat().SampleRate);
                // 96000 is only offered, not selected: the output stays at 48000.
                Assert.Contains(96000, graph.Filter.getSampleRates());
                Assert.Equal(RendererError.NoError, graph.Filter.OpenDeviceControlPanel());
            }
        }

        [Fact]
        public void AnUnknownDriverIsNotFoundAndItsTextIsTheLastErrorMessage()
        {
            using (var graph = new TestGraph())
            {
                Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
                try
                {
                    Assert.Equal(RendererError.DeviceNotFound, graph.Filter.setDriver("No Such Card [ASIO]"));
                    // The error code is polled because it may be set after setDriver returns.
                    Assert.True(SpinUntil(() => graph.Filter.getLastErrorCode() == RendererError.DeviceNotFound));
                    Assert.Equal("Audio device not found.", graph.Filter.getLastErrorMessage());
                }
                finally
                {
                    Assert.Equal(RendererError.NoError, graph.Filter.setDriver(TestSetup.Driver));
                }
            }
        }

        [Fact]
        public void AnUnsupportedOutputSampleRateIsRefused()
        {
            using (var graph = new TestGraph())
            {
                Assert.Equal(0, graph.Connect(new WaveFormat(48000, 16, 2)));
                try
                {
                    Assert.Equal(RendererError.SampleRateNotSupported, graph.Filter.setDesiredOutputSampleRate(12345));
                }
                finally
                {
                    // 0 is accepted, and this test uses it to undo its request.
                    Assert.Equal(RendererError.NoError, graph.Filter.setDesiredOutputSampleRate(0));
                }
            }
        }

        internal static bool SpinUntil(System.Func<bool> condition)
        {
            // Polls for up to 5000 ms and returns whether the condition came true.
            return System.Threading.SpinWait.SpinUntil(condition, 5000);
        }
    }
}
