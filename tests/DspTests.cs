/*
 * Exercises the sample path below the filter. BufferedSampleProvider places written blocks by
 * their write position and reads them against a ManualClock. DSPSampleProvider mixes inputs
 * through resamplers onto mapped outputs, and FftEventArgs groups FFT bins into bars. The input
 * pin splits received PCM or float bytes into one buffer per channel. ConstantInput is a mono
 * source of one value that can run out after a set number of samples, and checks after a resync
 * start at index Fade.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MultichannelAsioRenderer;
using NAudio.Utils;
using NAudio.Wave;
using Xunit;

namespace Tests
{
    public class DspTests
    {
        // The first 1 ms of a read after a resync is faded in.
        private const int Fade = 48;

        [Fact]
        public void BufferedSamplesAreReadAtTheirTimeAndAGapReadsAsSilence()
        {
            var clock = new ManualClock();
            using (var graph = new TestGraph(clock))
            {
                graph.Filter.PauseDSP(false);
                var buffer = new BufferedSampleProvider(48000, 48000, 1, graph.Filter.Data, 0);
                float[] first = Block(480, i => i / 1000f);
                float[] second = Block(480, i => -0.5f);
                // Positions count 100 ns units, as the read below shows: 480 samples are 10 ms, so
                // the first block ends at 1100000 and the gap up to 1200000 reads as 480 samples
                // of silence.
                buffer.SetWritePosition(1000000);
                buffer.AddSamples(first, 0, 480);
                buffer.SetWritePosition(1200000);
                buffer.AddSamples(second, 0, 480);

                // The read is placed at the first block's write position plus the card latency the
                // adapter reports.
                clock.Now = 1000000 + AudioAdapter.Instance.SoundCardLatency;
                var read = new float[1440];
                // 1440 samples cover the first block, the 10 ms gap and the second block, 480
                // each.
                Assert.Equal(1440, buffer.Read(read, 0, 1440));
                for (int i = Fade; i < 480; i++)
                {
                    Assert.Equal(first[i], read[i]);
                    Assert.Equal(0f, read[480 + i]);
                    Assert.Equal(second[i], read[960 + i]);
                }
            }
        }

        [Fact]
        public void TheMixerRoutesInputChannelsThroughItsResamplersToTheMappedOutputs()
        {
            TestSetup.Init();
            IRendererData data = RendererData.Create(null);
            // Both inputs run at ConstantInput's default 44100 Hz against a 48000 Hz output, and
            // the test expects each one to be wrapped in a WDL resampler.
            var mixer = new DSPSampleProvider(new IDSPSampleProvider[] { new ConstantInput(0.25f, data), new ConstantInput(-0.5f, data) },
                WaveFormat.CreateIeeeFloatWaveFormat(48000, 3), data, false);
            Assert.All(mixer.Inputs, input => Assert.Equal("WdlResamplingSampleProvider", input.GetType().Name));
            // Keys are output channels and values are the inputs summed into them: output 0 gets
            // input 1 (-0.5), output 2 gets 0.25 + -0.5 = -0.25, and unmapped output 1 stays 0.
            mixer.ChannelMapping = new ConcurrentDictionary<int, List<int>>
            {
                [0] = new List<int> { 1 },
                [2] = new List<int> { 0, 1 }
            };

            var output = new float[3 * 480];
            // Only the last ten frames of the tenth read are checked, to three decimals, so the
            // resamplers' start-up output is left out.
            for (int n = 0; n < 10; n++)
            {
                Assert.Equal(output.Length, mixer.Read(output, 0, output.Length));
            }
            for (int i = output.Length - 30; i < output.Length; i += 3)
            {
                Assert.Equal(-0.5f, output[i], 3);
                Assert.Equal(0f, output[i + 1]);
                Assert.Equal(-0.25f, output[i + 2], 3);
            }
        }

        [Fact]
        public void AnInputWithoutRendererKeepsTheNumberingAndAnEndedInputFallsSilent()
        {
            TestSetup.Init();
            IRendererData data = RendererData.Create(null);
            var stereo = WaveFormat.CreateIeeeFloatWaveFormat(48000, 2);
            // The first input has no renderer data and is skipped, but its channel keeps number 0.
            var mixer = new DSPSampleProvider(new IDSPSampleProvider[] { new ConstantInput(0.25f, null), new ConstantInput(0.5f, data, 48000, 4800) },
                stereo, data, false);
            // Output 0 takes input 1, the 0.5 source; output.Length - 2 is output 0 of the last
            // frame.
            mixer.ChannelMapping = new ConcurrentDictionary<int, List<int>> { [0] = new List<int> { 1 } };
            var output = new float[2 * 480];
            mixer.Read(output, 0, output.Length);
            Assert.Equal(0.5f, output[output.Length - 2], 3);
            // The 4800-sample input lasts ten reads of 480 frames, so after the first read and
            // twelve more the last read is past its end and must be all zeros.
            for (int n = 0; n < 12; n++)
            {
                mixer.Read(output, 0, output.Length);
            }
            Assert.All(output, sample => Assert.Equal(0f, sample));

            // Without inputs (a reload in progress) a read delivers nothing.
            Assert.Equal(0, new DSPSampleProvider(null, stereo, data, false).Read(output, 0, output.Length));
        }

        [Fact]
        public void EachSpectrumBarAveragesTheMagnitudesOfItsFrequencyRange()
        {
            // 1024 bins over 48000 Hz: bin 200 is 9375 Hz, inside bar 8 (8820 to 9922.5 Hz).
            var bins = new NAudio.Dsp.Complex[1024];
            bins[200].X = 10;
            bins[201].X = 10;
            float[] bars = new FftEventArgs(bins, 48000).FrequencyBars;
            Assert.Equal(8, System.Array.IndexOf(bars, bars.Max()));

            Assert.All(new FftEventArgs(new NAudio.Dsp.Complex[1024], 48000).NormalizedMagnitudes, m => Assert.Equal(0f, m));
        }

        [Theory]
        [InlineData(WaveFormatEncoding.Pcm, 16)]
        [InlineData(WaveFormatEncoding.Pcm, 24)]
        [InlineData(WaveFormatEncoding.IeeeFloat, 32)]
        public void ReceivedSamplesArriveDeinterleavedInTheChannelBuffers(WaveFormatEncoding encoding, int bits)
        {
            var clock = new ManualClock();
            using (var graph = new TestGraph(clock))
            {
                // Block align is channels × bits / 8, e.g. 2 × 24 / 8 = 6 bytes per frame and
                // 288000 bytes per second for 24-bit.
                var format = WaveFormat.CreateCustomFormat(encoding, 48000, 2, 48000 * 2 * bits / 8, 2 * bits / 8, bits);
                Assert.Equal(0, graph.Connect(format));
                AudioAdapter.Instance.StopStreaming();

                var bytes = new MemoryStream();
                var writer = new WaveFileWriter(new IgnoreDisposeStream(bytes), format);
                for (int i = 0; i < 480; i++)
                {
                    writer.WriteSample(0.25f);
                    writer.WriteSample(-0.5f);
                }
                writer.Flush();
                byte[] data = bytes.ToArray();
                // The writer puts a RIFF header before the samples; whatever precedes the last 480
                // frames is that header, and only the samples are delivered.
                int header = data.Length - 480 * format.BlockAlign;

                // Receive runs on its own thread, joined only after Stop, so a Receive that blocks
                // until the filter stops cannot hang the test.
                graph.Filter.Pause();
                var delivery = new Thread(() =>
                {
                    var payload = new byte[480 * format.BlockAlign];
                    System.Array.Copy(data, header, payload, 0, payload.Length);
                    // The sample spans 0 to 100000 in 100 ns units, the 10 ms that 480 frames last
                    // at 48000 Hz.
                    using (var sample = new DirectShow.BaseClasses.IMediaSampleImpl(payload, payload.Length, 0, 100000))
                    {
                        graph.Filter.InputPin.Receive(sample);
                    }
                });
                delivery.Start();
                BufferedSampleProvider[] inputs = graph.Filter.Data.Inputs;
                Assert.True(DriverTests.SpinUntil(() => inputs[0].BufferedSamples > 0 && inputs[1].BufferedSamples > 0));

                graph.Filter.PauseDSP(false);
                // The sample starts at 0, so the read time is the adapter's PREBUFFER plus the
                // card latency.
                clock.Now = AudioAdapter.Instance.PREBUFFER + AudioAdapter.Instance.SoundCardLatency;
                var left = new float[480];
                var right = new float[480];
                inputs[0].Read(left, 0, 480);
                inputs[1].Read(right, 0, 480);
                for (int i = Fade; i < 480; i++)
                {
                    // An unlicensed renderer plays its input at 0.4 / 2.
                    Assert.Equal(0.05f, left[i], 4);
                    // That is 0.25 × 0.2 and -0.5 × 0.2; four decimals allow for 16-bit and 24-bit
                    // rounding.
                    Assert.Equal(-0.1f, right[i], 4);
                }
                graph.Filter.Stop();
                delivery.Join();
            }
        }

        private static float[] Block(int length, System.Func<int, float> value)
        {
            var block = new float[length];
            for (int i = 0; i < length; i++)
            {
                block[i] = value(i);
            }
            return block;
        }

        /// <summary>A mono float input of one value.</summary>
        private sealed class ConstantInput : IDSPSampleProvider
        {
            private readonly float value;
            private readonly IRendererData data;
            /// <summary>
            /// Counts down on each read; the default int.MaxValue makes the input effectively
            /// endless.
            /// </summary>
            private int remaining;

            public ConstantInput(float value, IRendererData data, int rate = 44100, int samples = int.MaxValue)
            {
                this.value = value;
                this.data = data;
                remaining = samples;
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(rate, 1);
            }

            public override IRendererData Data
            {
                get { return data; }
            }

            /// <summary>
            /// Returns fewer than count as remaining runs low and 0 once it is used up, leaving the
            /// rest of the buffer untouched.
            /// </summary>
            public override int Read(float[] buffer, int offset, int count)
            {
                count = System.Math.Min(count, remaining);
                remaining -= count;
                for (int i = 0; i < count; i++)
                {
                    buffer[offset + i] = value;
                }
                return count;
            }
        }
    }
}
