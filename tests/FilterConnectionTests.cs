/*
 * Checks the media types the input pin takes. 16-bit PCM and 32-bit float connect, and the float
 * connection reports six channels. A non-audio major type, A-law and 64-bit float get
 * VFW_E_INVALIDMEDIATYPE, and 64-bit float also leaves SampleFormatNotSupported as the last error.
 */
using System;
using DirectShow;
using DirectShow.BaseClasses;
using NAudio.Wave;
using Sonic;
using Xunit;

namespace Tests
{
    // The input pin's connection asks the filter's CheckMediaType and completes only on S_OK.
    public class FilterConnectionTests
    {
        [Fact]
        public void AudioPcmAndFloatTypesConnect()
        {
            using (var pcm = new TestGraph())
            using (var ieee = new TestGraph())
            {
                Assert.Equal(COMHelper.S_OK, pcm.Connect(new WaveFormat(48000, 16, 2)));
                Assert.True(pcm.Filter.InputPin.IsConnected);
                Assert.Equal(COMHelper.S_OK, ieee.Connect(WaveFormat.CreateIeeeFloatWaveFormat(44100, 6)));
                Assert.Equal(6, ieee.Filter.getInputChannelCount());
            }
        }

        [Fact]
        public void NonAudioNonPcmAnd64BitTypesAreRefused()
        {
            using (var graph = new TestGraph())
            {
                AMMediaType video = Host.MediaTypeOf(new WaveFormat(48000, 16, 2));
                // Only the major type changes, so that alone is what gets refused.
                video.majorType = new Guid("73646976-0000-0010-8000-00AA00389B71");
                // ReceiveConnection is called directly with a bare output pin, since Connect only
                // takes a WaveFormat.
                Assert.Equal(COMHelper.VFW_E_INVALIDMEDIATYPE, graph.Filter.InputPin.ReceiveConnection(new IPinImpl("Output"), video));

                Assert.Equal(COMHelper.VFW_E_INVALIDMEDIATYPE, graph.Connect(WaveFormat.CreateALawFormat(8000, 2)));

                // 8 bytes a sample: block align 2 × 8 = 16 and 48000 × 16 bytes per second.
                Assert.Equal(COMHelper.VFW_E_INVALIDMEDIATYPE, graph.Connect(WaveFormat.CreateCustomFormat(WaveFormatEncoding.IeeeFloat, 48000, 2, 48000 * 16, 16, 64)));
                Assert.Equal(RendererError.SampleFormatNotSupported, graph.Filter.getLastErrorCode());
                Assert.False(graph.Filter.InputPin.IsConnected);
            }
        }
    }
}
