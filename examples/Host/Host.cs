// Does what a DirectShow graph and its property frame do for the renderer filter:
//   Host.exe --register | --unregister       registers the filter (as regasm and the filter mapper do)
//   Host.exe [--pages] file.wav              plays the file through the filter; --pages shows its property pages
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShow;
using DirectShow.BaseClasses;
using NAudio.Wave;
using Sonic;
using Renderer = MultichannelAsioRenderer.MultichannelAsioRenderer;

public static class Host
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length == 1 && (args[0] == "--register" || args[0] == "--unregister"))
        {
            MultichannelAsioRenderer.AudioAdapter.IsInstalling = true;
            bool register = args[0] == "--register";
            int hr;
            if (register)
            {
                hr = BaseFilter.RegisterFilter(typeof(Renderer));
                Renderer.RegisterCOM(typeof(Renderer));
            }
            else
            {
                Renderer.UnregisterCOM(typeof(Renderer));
                hr = BaseFilter.UnregisterFilter(typeof(Renderer));
            }
            Console.WriteLine((register ? "Registered " : "Unregistered ") + typeof(Renderer).GUID.ToString("B") + ": " + new HRESULT(hr));
            return hr;
        }
        bool showPages = args.Length == 2 && args[0] == "--pages";
        if (args.Length != (showPages ? 2 : 1))
        {
            Console.Error.WriteLine("usage: Host.exe --register | --unregister | [--pages] file.wav");
            return 2;
        }
        return Play(Path.GetFullPath(args[args.Length - 1]), showPages);
    }

    static int Play(string file, bool showPages)
    {
        using (var reader = new WaveFileReader(file))
        {
            var clock = new SystemClock();
            var filter = new Renderer();
            var graph = new FilterGraph(file);
            graph.AddFilter(filter, "Multichannel Asio Renderer");
            filter.SetSyncSource(clock);

            int hr = filter.InputPin.ReceiveConnection(new IPinImpl("Wave Parser Output"), MediaTypeOf(reader.WaveFormat));
            if (hr != COMHelper.S_OK)
            {
                Console.Error.WriteLine("The filter refused " + reader.WaveFormat + ": " + new HRESULT(hr) + " " + filter.getLastErrorMessage());
                graph.RemoveFilter(filter);
                return 1;
            }
            Console.WriteLine("Connected " + reader.WaveFormat + " to " + filter.getOutputChannelCount() + " outputs of " + MultichannelAsioRenderer.AudioAdapter.Instance.DriverName);

            filter.Pause();
            var streaming = new Thread(() => Deliver(reader, filter)) { IsBackground = true };
            streaming.Start();
            FilterState state;
            for (int i = 0; i < 200 && filter.GetState(0, out state) == COMHelper.VFW_S_STATE_INTERMEDIATE; i++)
            {
                Thread.Sleep(10);
            }
            long now;
            clock.GetTime(out now);
            filter.Run(now + 2000000);

            if (showPages)
            {
                Application.Run(PropertyFrame(filter));
            }
            while (!streaming.Join(100) && !showPages)
            {
            }
            filter.Stop();
            streaming.Join();
            graph.RemoveFilter(filter);
            MultichannelAsioRenderer.AudioAdapter.Instance.StopStreaming();
            MultichannelAsioRenderer.AudioAdapter.Instance.DisposeDriver();
            return 0;
        }
    }

    /// <summary>An audio media type whose format block is the file's own WAVEFORMATEX(TENSIBLE).</summary>
    public static AMMediaType MediaTypeOf(WaveFormat format)
    {
        var bytes = new MemoryStream();
        format.Serialize(new BinaryWriter(bytes));
        byte[] block = bytes.ToArray();
        var mt = new AMMediaType
        {
            majorType = MediaType.Audio,
            subType = new Guid((int)format.Encoding, 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71),
            formatType = FormatType.WaveEx,
            sampleSize = format.BlockAlign,
            formatSize = block.Length - 4,
            formatPtr = Marshal.AllocHGlobal(block.Length - 4)
        };
        Marshal.Copy(block, 4, mt.formatPtr, mt.formatSize);
        if (format.Encoding == WaveFormatEncoding.Extensible)
        {
            var subFormat = new byte[16];
            Array.Copy(block, 4 + 24, subFormat, 0, 16);
            mt.subType = new Guid(subFormat);
        }
        return mt;
    }

    /// <summary>The source's streaming thread: timestamped samples of 100 ms, then end of stream once played.</summary>
    public static void Deliver(WaveFileReader reader, Renderer filter)
    {
        var buffer = new byte[reader.WaveFormat.AverageBytesPerSecond / 10 / reader.WaveFormat.BlockAlign * reader.WaveFormat.BlockAlign];
        long time = 0;
        int read;
        while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
        {
            long duration = (long)read / reader.WaveFormat.BlockAlign * 10000000 / reader.WaveFormat.SampleRate;
            using (var sample = new IMediaSampleImpl(buffer, read, time, time + duration))
            {
                if (filter.InputPin.Receive(sample) == COMHelper.VFW_E_WRONG_STATE)
                {
                    return;
                }
            }
            time += duration;
        }
        long streamTime;
        while (filter.State == FilterState.Running && filter.StreamTime(out streamTime) == COMHelper.S_OK && streamTime < time + 5000000)
        {
            Thread.Sleep(20);
        }
        filter.InputPin.EndOfStream();
    }

    /// <summary>The property frame: every page of the filter's PropPageSetup on a tab of one window.</summary>
    static Form PropertyFrame(Renderer filter)
    {
        var frame = new Form { Text = "Multichannel Asio Renderer Properties" };
        var tabs = new TabControl { Dock = DockStyle.Fill };
        frame.Controls.Add(tabs);
        IntPtr unknown = Marshal.GetIUnknownForObject(filter);
        foreach (Type type in typeof(Renderer).GetCustomAttribute<PropPageSetupAttribute>().Pages)
        {
            var page = (BasePropertyPage)Activator.CreateInstance(type);
            page.OnConnect(unknown);
            frame.ClientSize = new System.Drawing.Size(Math.Max(frame.ClientSize.Width, page.ClientSize.Width + 8), Math.Max(frame.ClientSize.Height, page.ClientSize.Height + 30));
            page.TopLevel = false;
            page.FormBorderStyle = FormBorderStyle.None;
            page.Dock = DockStyle.Fill;
            var tab = new TabPage(page.Title ?? page.Text);
            tab.Controls.Add(page);
            tabs.TabPages.Add(tab);
            page.Show();
        }
        tabs.SelectedIndexChanged += (s, e) => ((BasePropertyPage)tabs.SelectedTab.Controls[0]).OnActivate();
        frame.Shown += (s, e) => ((BasePropertyPage)tabs.SelectedTab.Controls[0]).OnActivate();
        frame.FormClosed += (s, e) =>
        {
            foreach (TabPage tab in tabs.TabPages)
            {
                ((BasePropertyPage)tab.Controls[0]).OnDisconnect();
            }
            Marshal.Release(unknown);
        };
        return frame;
    }
}
