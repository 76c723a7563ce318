// Stand-in for the managed DirectShow base-class library: the filter, renderer, pin, media sample
// and property page bases, the setup attributes and the registration that regasm and the filter
// mapper perform on Windows. Only what the renderer filter calls is here.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Sonic;

namespace DirectShow.BaseClasses
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AMovieSetupAttribute : Attribute
    {
        public AMovieSetupAttribute(string name, Merit merit, string categoryClsid)
        {
            Name = name;
            Merit = merit;
            Category = new Guid(categoryClsid);
        }

        public string Name { get; }
        public Merit Merit { get; }
        public Guid Category { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PropPageSetupAttribute : Attribute
    {
        public PropPageSetupAttribute(params Type[] pages)
        {
            Pages = pages;
        }

        public Type[] Pages { get; }
    }

    /// <summary>A media sample: a copy of the data in unmanaged memory with its stream times.</summary>
    public class IMediaSampleImpl : IDisposable
    {
        private IntPtr buffer;
        private readonly int length;
        private long timeStart;
        private long timeEnd;
        private bool timeValid;

        public IMediaSampleImpl(byte[] data, int length, long timeStart, long timeEnd)
        {
            this.length = length;
            buffer = Marshal.AllocHGlobal(Math.Max(length, 1));
            Marshal.Copy(data, 0, buffer, length);
            // Every sample here carries times, so GetTime never returns VFW_E_SAMPLE_TIME_NOT_SET,
            // which a DirectShow sample without times does return.
            SetTime(timeStart, timeEnd);
        }

        public int GetPointer(out IntPtr ppBuffer)
        {
            ppBuffer = buffer;
            return COMHelper.S_OK;
        }

        public int GetActualDataLength()
        {
            return length;
        }

        public int SetTime(long tStart, long tEnd)
        {
            timeStart = tStart;
            timeEnd = tEnd;
            timeValid = true;
            return COMHelper.S_OK;
        }

        public int GetTime(out long tStart, out long tEnd)
        {
            tStart = timeStart;
            tEnd = timeEnd;
            return timeValid ? COMHelper.S_OK : COMHelper.VFW_E_SAMPLE_TIME_NOT_SET;
        }

        public void Dispose()
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
                buffer = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        ~IMediaSampleImpl()
        {
            Dispose();
        }
    }

    public class IPinImpl
    {
        public IPinImpl(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// The input pin of a renderer: connection with type negotiation, and the streaming calls an
    /// upstream filter makes, all handed to the renderer filter.
    /// </summary>
    public class RendererInputPin : IPinImpl
    {
        protected BaseRendererFilter m_Filter;
        private IPinImpl connectedTo;

        public RendererInputPin(string name, BaseRendererFilter filter) : base(name)
        {
            m_Filter = filter;
        }

        public bool IsConnected
        {
            get { return connectedTo != null; }
        }

        public AMMediaType CurrentMediaType { get; private set; }

        /// <summary>
        /// An upstream output pin offers a type: the filter checks it, and only S_OK connects, after
        /// which the filter completes the connection.
        /// </summary>
        public int ReceiveConnection(IPinImpl pConnector, AMMediaType pmt)
        {
            if (IsConnected)
            {
                return COMHelper.VFW_E_ALREADY_CONNECTED;
            }
            if (m_Filter.State != FilterState.Stopped)
            {
                return COMHelper.VFW_E_WRONG_STATE;
            }
            int hr = m_Filter.CheckMediaType(pmt);
            if (hr != COMHelper.S_OK)
            {
                return COMHelper.FAILED(hr) ? hr : COMHelper.VFW_E_TYPE_NOT_ACCEPTED;
            }
            connectedTo = pConnector;
            CurrentMediaType = pmt;
            hr = m_Filter.CompleteConnect(ref pConnector);
            if (COMHelper.FAILED(hr))
            {
                Disconnect();
            }
            return hr;
        }

        public virtual int Disconnect()
        {
            if (!IsConnected)
            {
                return COMHelper.S_FALSE;
            }
            connectedTo = null;
            CurrentMediaType = null;
            return m_Filter.BreakConnect();
        }

        public int Receive(IMediaSampleImpl pSample)
        {
            if (!IsConnected)
            {
                return COMHelper.VFW_E_NOT_CONNECTED;
            }
            return m_Filter.Receive(pSample);
        }

        public int EndOfStream()
        {
            return m_Filter.EndOfStream();
        }

        public int BeginFlush()
        {
            return m_Filter.BeginFlush();
        }

        public int EndFlush()
        {
            return m_Filter.EndFlush();
        }
    }

    [ComVisible(true)]
    public abstract class BaseFilter : COMHelper, IBaseFilter
    {
        protected readonly object FilterLock = new object();
        private readonly List<IPinImpl> pins = new List<IPinImpl>();
        private bool pinsInitialized;
        private IReferenceClock clock;
        private long startTime;
        private FilterState state = FilterState.Stopped;

        /// <summary>Pulsed whenever the state changes, for threads waiting on it.</summary>
        protected readonly object StateChanged = new object();

        protected BaseFilter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IFilterGraph FilterGraph { get; private set; }

        public FilterState State
        {
            get { return state; }
        }

        protected IPinImpl FirstPin
        {
            get
            {
                if (!pinsInitialized)
                {
                    pinsInitialized = true;
                    OnInitializePins();
                }
                return pins.Count > 0 ? pins[0] : null;
            }
        }

        protected int AddPin(IPinImpl pin)
        {
            pins.Add(pin);
            return S_OK;
        }

        protected virtual int OnInitializePins()
        {
            return S_OK;
        }

        protected void SetState(FilterState newState)
        {
            lock (StateChanged)
            {
                state = newState;
                Monitor.PulseAll(StateChanged);
            }
        }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = GetType().GUID;
            return S_OK;
        }

        public virtual int Stop()
        {
            SetState(FilterState.Stopped);
            return S_OK;
        }

        public virtual int Pause()
        {
            SetState(FilterState.Paused);
            return S_OK;
        }

        public virtual int Run(long tStart)
        {
            startTime = tStart;
            SetState(FilterState.Running);
            return S_OK;
        }

        public virtual int GetState(int dwMilliSecsTimeout, out FilterState filtState)
        {
            filtState = state;
            return S_OK;
        }

        public int SetSyncSource(IReferenceClock pClock)
        {
            clock = pClock;
            return S_OK;
        }

        public int GetSyncSource(out IReferenceClock pClock)
        {
            pClock = clock;
            return S_OK;
        }

        /// <summary>Clock time less the start time given to Run, in 100 ns units; no lock is taken.</summary>
        public virtual int StreamTime(out long rtStream)
        {
            rtStream = 0;
            IReferenceClock c = clock;
            if (c == null)
            {
                return VFW_E_NO_CLOCK;
            }
            long now;
            int hr = c.GetTime(out now);
            if (FAILED(hr))
            {
                return hr;
            }
            rtStream = now - startTime;
            return S_OK;
        }

        /// <summary>A null graph pointer means the filter leaves its graph.</summary>
        public virtual int JoinFilterGraph(IntPtr pGraph, string pName)
        {
            FilterGraph = pGraph == IntPtr.Zero ? null : Marshal.GetObjectForIUnknown(pGraph) as IFilterGraph;
            if (pName != null)
            {
                Name = pName;
            }
            return S_OK;
        }

        protected virtual int AfterInstall(HRESULT hr, ref RegFilter2 _reginfo, ref IFilterMapper2 _mapper2)
        {
            return S_OK;
        }

        protected virtual int AfterUninstall(HRESULT hr, ref IFilterMapper2 _mapper2)
        {
            return S_OK;
        }

        /// <summary>The file that the source filter of the filter's graph reads, or "".</summary>
        public static string FindFileName(BaseFilter filter)
        {
            var graph = filter.FilterGraph as DirectShow.FilterGraph;
            return graph == null ? "" : graph.SourceFileName;
        }

        private const string CategoryInstances = @"CLSID\{0}\Instance\{1}";

        /// <summary>
        /// What regasm and IFilterMapper2 do for a filter class: records the class, its property
        /// pages and its entry in the filter category, then calls AfterInstall on an instance.
        /// </summary>
        [ComRegisterFunction]
        public static int RegisterFilter(Type filterType)
        {
            var setup = filterType.GetCustomAttribute<AMovieSetupAttribute>();
            if (setup == null)
            {
                return E_FAIL;
            }
            string clsid = filterType.GUID.ToString("B").ToUpperInvariant();
            var pages = filterType.GetCustomAttribute<PropPageSetupAttribute>();
            var pageIds = new List<string>();
            if (pages != null)
            {
                foreach (Type page in pages.Pages)
                {
                    RegisterClass(page, page.FullName);
                    pageIds.Add(page.GUID.ToString("B").ToUpperInvariant());
                }
            }
            using (RegistryKey key = RegisterClass(filterType, setup.Name))
            {
                key.SetValue("PropertyPages", pageIds.ToArray(), RegistryValueKind.MultiString);
            }
            string category = setup.Category.ToString("B").ToUpperInvariant();
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(string.Format(CategoryInstances, category, clsid)))
            {
                key.SetValue("FriendlyName", setup.Name);
                key.SetValue("CLSID", clsid);
                key.SetValue("Merit", unchecked((int)(uint)setup.Merit), RegistryValueKind.DWord);
            }
            var filter = (BaseFilter)Activator.CreateInstance(filterType);
            var reginfo = new RegFilter2();
            IFilterMapper2 mapper = null;
            // In this stub AfterInstall gets an empty RegFilter2 and a null mapper, and no pins or
            // media types are registered. Registration through IFilterMapper2 records those and
            // hands its mapper over.
            return filter.AfterInstall(S_OK, ref reginfo, ref mapper);
        }

        [ComUnregisterFunction]
        public static int UnregisterFilter(Type filterType)
        {
            var setup = filterType.GetCustomAttribute<AMovieSetupAttribute>();
            if (setup == null)
            {
                return E_FAIL;
            }
            string clsid = filterType.GUID.ToString("B").ToUpperInvariant();
            var pages = filterType.GetCustomAttribute<PropPageSetupAttribute>();
            if (pages != null)
            {
                foreach (Type page in pages.Pages)
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + page.GUID.ToString("B").ToUpperInvariant(), false);
                }
            }
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid, false);
            Registry.ClassesRoot.DeleteSubKeyTree(string.Format(CategoryInstances, setup.Category.ToString("B").ToUpperInvariant(), clsid), false);
            var filter = (BaseFilter)Activator.CreateInstance(filterType);
            IFilterMapper2 mapper = null;
            return filter.AfterUninstall(S_OK, ref mapper);
        }

        private static RegistryKey RegisterClass(Type type, string name)
        {
            RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + type.GUID.ToString("B").ToUpperInvariant());
            key.SetValue("", name);
            using (RegistryKey server = key.CreateSubKey("InprocServer32"))
            {
                server.SetValue("", "mscoree.dll");
                server.SetValue("ThreadingModel", "Both");
                server.SetValue("Class", type.FullName);
                server.SetValue("Assembly", type.Assembly.FullName);
                server.SetValue("CodeBase", type.Assembly.CodeBase);
            }
            return key;
        }
    }

    /// <summary>
    /// A renderer: samples received while paused are handed to OnReceiveFirstSample and held until the
    /// filter runs; while running each sample is scheduled and rendered once the stream time reaches
    /// its start time. Stop and flushing abort a waiting sample.
    /// </summary>
    public abstract class BaseRendererFilter : BaseFilter
    {
        protected readonly object m_RendererLock = new object();
        private readonly object receiveLock = new object();
        private volatile bool flushing;
        private volatile bool haveFirstSample;

        protected BaseRendererFilter(string name) : base(name)
        {
        }

        public RendererInputPin InputPin
        {
            get { return FirstPin as RendererInputPin; }
        }

        public bool IsEndOfStream { get; private set; }

        public bool IsStreaming { get; private set; }

        public virtual int StartStreaming()
        {
            IsStreaming = true;
            return S_OK;
        }

        public virtual int Active()
        {
            return S_OK;
        }

        public abstract int CheckMediaType(AMMediaType pmt);

        public virtual int CompleteConnect(ref IPinImpl pReceivePin)
        {
            return S_OK;
        }

        public virtual int BreakConnect()
        {
            return S_OK;
        }

        public override int Pause()
        {
            lock (FilterLock)
            {
                if (State == FilterState.Stopped)
                {
                    IsEndOfStream = false;
                    haveFirstSample = false;
                    Active();
                }
                IsStreaming = false;
                return base.Pause();
            }
        }

        public override int Run(long tStart)
        {
            lock (FilterLock)
            {
                if (State == FilterState.Stopped)
                {
                    IsEndOfStream = false;
                    Active();
                }
                IsStreaming = true;
                return base.Run(tStart);
            }
        }

        public override int Stop()
        {
            lock (FilterLock)
            {
                IsStreaming = false;
                IsEndOfStream = false;
                haveFirstSample = false;
                return base.Stop();
            }
        }

        /// <summary>While paused the state is intermediate until the first sample has arrived.</summary>
        public override int GetState(int dwMilliSecsTimeout, out FilterState filtState)
        {
            // The timeout is ignored in this stub, which answers at once. The DirectShow base
            // renderer waits up to the timeout for the first sample before it reports the
            // intermediate state.
            base.GetState(dwMilliSecsTimeout, out filtState);
            if (filtState == FilterState.Paused && !haveFirstSample && !IsEndOfStream)
            {
                return VFW_S_STATE_INTERMEDIATE;
            }
            return S_OK;
        }

        public int GetSampleTimes(ref IMediaSampleImpl pMediaSample, out long pStartTime, out long pEndTime)
        {
            int hr = pMediaSample.GetTime(out pStartTime, out pEndTime);
            if (FAILED(hr))
            {
                return hr;
            }
            return pEndTime < pStartTime ? E_INVALIDARG : S_OK;
        }

        public virtual int BeginFlush()
        {
            lock (StateChanged)
            {
                flushing = true;
                Monitor.PulseAll(StateChanged);
            }
            return S_OK;
        }

        public virtual int EndFlush()
        {
            flushing = false;
            IsEndOfStream = false;
            return S_OK;
        }

        public virtual int EndOfStream()
        {
            if (State == FilterState.Stopped)
            {
                return VFW_E_WRONG_STATE;
            }
            // This stub only sets the flag. The DirectShow base renderer also sends EC_COMPLETE to
            // the graph once it is running and no sample is pending.
            IsEndOfStream = true;
            return S_OK;
        }

        public virtual int SetRate(double dRate)
        {
            return dRate > 0 ? S_OK : E_INVALIDARG;
        }

        /// <summary>
        /// Waits, without holding any filter lock, until the stream time reaches the sample's start
        /// time; returns false when the wait is aborted by Stop or a flush.
        /// </summary>
        public virtual bool ScheduleSample(ref IMediaSampleImpl pMediaSample)
        {
            long start, end;
            if (FAILED(GetSampleTimes(ref pMediaSample, out start, out end)))
            {
                return false;
            }
            lock (StateChanged)
            {
                while (true)
                {
                    if (flushing || State == FilterState.Stopped)
                    {
                        return false;
                    }
                    long now;
                    if (State == FilterState.Running)
                    {
                        if (StreamTime(out now) != S_OK || now >= start)
                        {
                            return true;
                        }
                        // Polls the stream time in steps of 1 to 10 ms. A sample 25 ms ahead gives
                        // (start - now) / 10000 = 25, so the wait is 10 ms. The DirectShow base
                        // renderer instead waits for an advise set on the reference clock.
                        Monitor.Wait(StateChanged, (int)Math.Max(1, Math.Min(10, (start - now) / 10000)));
                    }
                    else
                    {
                        Monitor.Wait(StateChanged, 10);
                    }
                }
            }
        }

        public virtual void OnReceiveFirstSample(ref IMediaSampleImpl pMediaSample)
        {
        }

        public abstract int DoRenderSample(ref IMediaSampleImpl pMediaSample);

        /// <summary>The input pin's Receive.</summary>
        internal int Receive(IMediaSampleImpl pSample)
        {
            lock (receiveLock)
            {
                if (State == FilterState.Stopped)
                {
                    return VFW_E_WRONG_STATE;
                }
                if (flushing)
                {
                    return S_FALSE;
                }
                if (IsEndOfStream)
                {
                    return VFW_E_SAMPLE_REJECTED_EOS;
                }
                if (State == FilterState.Paused)
                {
                    haveFirstSample = true;
                    OnReceiveFirstSample(ref pSample);
                    lock (StateChanged)
                    {
                        while (State == FilterState.Paused && !flushing)
                        {
                            Monitor.Wait(StateChanged, 10);
                        }
                    }
                    if (State != FilterState.Running || flushing)
                    {
                        return S_FALSE;
                    }
                }
                if (!ScheduleSample(ref pSample))
                {
                    return S_OK;
                }
                lock (m_RendererLock)
                {
                    return DoRenderSample(ref pSample);
                }
            }
        }
    }

    /// <summary>
    /// A property page: a form that a property frame shows inside its own window, connected to the
    /// filter through OnConnect and shown through OnActivate.
    /// </summary>
    public class BasePropertyPage : Form
    {
        public BasePropertyPage()
        {
        }

        public string Title { get; set; }

        public virtual HRESULT OnConnect(IntPtr pUnknown)
        {
            return COMHelper.S_OK;
        }

        public virtual HRESULT OnActivate()
        {
            return COMHelper.S_OK;
        }

        public virtual HRESULT OnDisconnect()
        {
            return COMHelper.S_OK;
        }
    }
}
