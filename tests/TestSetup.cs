using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DirectShow;
using DirectShow.BaseClasses;
using NAudio.Wave;
using Renderer = MultichannelAsioRenderer.MultichannelAsioRenderer;

namespace Tests
{
    /// <summary>
    /// Settings every test shares, made before the adapter starts: the licence server stand-in (which
    /// refuses) and a stand-in card with four outputs.
    /// </summary>
    public static class TestSetup
    {
        public const int OutputChannels = 4;
        public const string Driver = "Stand-in ASIO Card [ASIO]";

        static TestSetup()
        {
            // Port 0 makes the system pick a free port; the listener is stopped so the licence
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            LicenseServer.Program.Start(port);
            Environment.SetEnvironmentVariable("MULTICHANNELASIORENDERER_LICENSE_SERVER", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("ASIO_STANDIN_CHANNELS", OutputChannels.ToString());
            // Cleared here so the card writes no WAV file unless a test sets the path.
            Environment.SetEnvironmentVariable("ASIO_STANDIN_WAV", null);
        }

        /// <summary>
        /// Empty on purpose: calling it makes sure the static constructor has run.
        /// </summary>
        public static void Init()
        {
        }
    }

    /// <summary>A graph holding one renderer filter, as the host example builds it.</summary>
    public sealed class TestGraph : IDisposable
    {
        public TestGraph(IReferenceClock clock = null, string sourceFile = null)
        {
            TestSetup.Init();
            Filter = new Renderer();
            // Without a source file, a fresh temporary .wav path is used.
            Graph = new FilterGraph(sourceFile ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav"));
            Graph.AddFilter(Filter, "Renderer");
            Filter.SetSyncSource(clock ?? new SystemClock());
        }

        public Renderer Filter { get; }
        public FilterGraph Graph { get; }

        public int Connect(WaveFormat format)
        {
            return Filter.InputPin.ReceiveConnection(new IPinImpl("Output"), Host.MediaTypeOf(format));
        }

        public void Dispose()
        {
            // Stops the filter before its pin is disconnected and before it leaves the graph.
            Filter.Stop();
            Filter.InputPin.Disconnect();
            Graph.RemoveFilter(Filter);
        }
    }

    /// <summary>A reference clock that stands still until a test moves it.</summary>
    internal sealed class ManualClock : IReferenceClock
    {
        public long Now;

        public int GetTime(out long pTime)
        {
            pTime = Now;
            return 0;
        }

        /// <summary>
        /// Reports success with cookie 0 and signals no handle, so nothing waits on this clock's
        /// events.
        /// </summary>
        public int AdviseTime(long baseTime, long streamTime, IntPtr hEvent, out int pdwAdviseCookie)
        {
            pdwAdviseCookie = 0;
            return 0;
        }

        public int AdvisePeriodic(long startTime, long periodTime, IntPtr hSemaphore, out int pdwAdviseCookie)
        {
            pdwAdviseCookie = 0;
            return 0;
        }

        public int Unadvise(int dwAdviseCookie)
        {
            return 0;
        }
    }
}
