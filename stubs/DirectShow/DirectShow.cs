// Stand-in for the DirectShow runtime types (quartz.dll and its COM interfaces) that these machines
// lack: media types, filter states, the filter interfaces, a Stopwatch-based system reference clock
// and a filter graph that a host uses to place a filter in a graph with a source file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Sonic;

namespace DirectShow
{
    public enum FilterState
    {
        Stopped = 0,
        Paused = 1,
        Running = 2
    }

    /// <summary>Filter merit; filters pass their own value as a cast number.</summary>
    public enum Merit : uint
    {
    }

    /// <summary>Speaker positions of WAVEFORMATEXTENSIBLE.dwChannelMask, one bit each.</summary>
    public enum SPEAKER : uint
    {
        FRONT_LEFT = 0x1,
        FRONT_RIGHT = 0x2,
        FRONT_CENTER = 0x4,
        LOW_FREQUENCY = 0x8,
        BACK_LEFT = 0x10,
        BACK_RIGHT = 0x20,
        FRONT_LEFT_OF_CENTER = 0x40,
        FRONT_RIGHT_OF_CENTER = 0x80,
        BACK_CENTER = 0x100,
        SIDE_LEFT = 0x200,
        SIDE_RIGHT = 0x400,
        TOP_CENTER = 0x800,
        TOP_FRONT_LEFT = 0x1000,
        TOP_FRONT_CENTER = 0x2000,
        TOP_FRONT_RIGHT = 0x4000,
        TOP_BACK_LEFT = 0x8000,
        TOP_BACK_CENTER = 0x10000,
        TOP_BACK_RIGHT = 0x20000
    }

    public static class MediaType
    {
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid PCM = new Guid("00000001-0000-0010-8000-00AA00389B71");
        public static readonly Guid IEEE_FLOAT = new Guid("00000003-0000-0010-8000-00AA00389B71");
    }

    public static class FormatType
    {
        public static readonly Guid WaveEx = new Guid("05589F81-C356-11CE-BF01-00AA0055595A");
    }

    /// <summary>
    /// AM_MEDIA_TYPE: the format block (a WAVEFORMATEX for audio) lies in unmanaged memory at formatPtr.
    /// </summary>
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public bool fixedSizeSamples = true;
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;

        /// <summary>A type is valid when it names a major type and its format block has a size.</summary>
        public bool IsValid()
        {
            return majorType != Guid.Empty && (formatPtr == IntPtr.Zero || formatSize > 0);
        }
    }

    public interface IReferenceClock
    {
        int GetTime(out long pTime);
        int AdviseTime(long baseTime, long streamTime, IntPtr hEvent, out int pdwAdviseCookie);
        int AdvisePeriodic(long startTime, long periodTime, IntPtr hSemaphore, out int pdwAdviseCookie);
        int Unadvise(int dwAdviseCookie);
    }

    public interface IBasicAudio
    {
        int put_Volume(int lVolume);
        int get_Volume(out int plVolume);
        int put_Balance(int lBalance);
        int get_Balance(out int plBalance);
    }

    public interface IAMFilterMiscFlags
    {
        int GetMiscFlags();
    }

    public interface IPersist
    {
        int GetClassID(out Guid pClassID);
    }

    public interface IMediaFilter : IPersist
    {
        int Stop();
        int Pause();
        int Run(long tStart);
        int GetState(int dwMilliSecsTimeout, out FilterState filtState);
        int SetSyncSource(IReferenceClock pClock);
        int GetSyncSource(out IReferenceClock pClock);
    }

    public interface IBaseFilter : IMediaFilter
    {
        int JoinFilterGraph(IntPtr pGraph, string pName);
    }

    public interface IFilterGraph
    {
        int RemoveFilter(IBaseFilter pFilter);
    }

    public interface IFilterMapper2
    {
    }

    public struct RegFilter2
    {
    }

    /// <summary>
    /// The system reference clock: 100 ns units from a Stopwatch. Advise requests need Win32 event
    /// handles, which do not exist here; the base classes wait for a sample's time by reading GetTime.
    /// </summary>
    public class SystemClock : IReferenceClock
    {
        private static readonly Stopwatch watch = Stopwatch.StartNew();

        public int GetTime(out long pTime)
        {
            pTime = (long)(watch.ElapsedTicks * (10000000.0 / Stopwatch.Frequency));
            return COMHelper.S_OK;
        }

        public int AdviseTime(long baseTime, long streamTime, IntPtr hEvent, out int pdwAdviseCookie)
        {
            pdwAdviseCookie = 0;
            return COMHelper.E_NOTIMPL;
        }

        public int AdvisePeriodic(long startTime, long periodTime, IntPtr hSemaphore, out int pdwAdviseCookie)
        {
            pdwAdviseCookie = 0;
            return COMHelper.E_NOTIMPL;
        }

        public int Unadvise(int dwAdviseCookie)
        {
            return COMHelper.E_NOTIMPL;
        }
    }

    /// <summary>
    /// The filter graph manager's part that a renderer sees: filters join and leave it, and its source
    /// filter reads SourceFileName.
    /// </summary>
    [ComVisible(true)]
    public class FilterGraph : IFilterGraph
    {
        private readonly List<IBaseFilter> filters = new List<IBaseFilter>();

        public FilterGraph(string sourceFileName)
        {
            SourceFileName = sourceFileName;
        }

        public string SourceFileName { get; }

        public int AddFilter(IBaseFilter filter, string name)
        {
            filters.Add(filter);
            IntPtr graph = Marshal.GetIUnknownForObject(this);
            try
            {
                return filter.JoinFilterGraph(graph, name);
            }
            finally
            {
                Marshal.Release(graph);
            }
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            if (!filters.Remove(pFilter))
            {
                return COMHelper.E_FAIL;
            }
            return pFilter.JoinFilterGraph(IntPtr.Zero, null);
        }
    }
}

namespace DirectShow.Interfaces
{
    // The filter's pin imports this namespace of the base-class library; nothing of it is used.
    internal static class NamespaceAnchor
    {
    }
}

namespace DirectShow.MediaTypes
{
    // The older version's pin imports this namespace of the base-class library; nothing of it is used.
    internal static class NamespaceAnchor
    {
    }
}
