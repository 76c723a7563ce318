/*
 * Provides a DirectShow reference clock whose time, in 100 ns units, is advanced from the Windows
 * performance counter and scaled by a shared play rate. A background thread started in the
 * constructor keeps reading that time and walks the advise list. It sets the event of each
 * one-shot advise once its reference time is reached and removes it, and it signals periodic
 * advises through their packet methods. AdviseTime, AdvisePeriodic, Unadvise and Reset change the
 * list under its lock, which also guards the time fields. Dispose stops the loop and waits for the
 * thread.
 */
namespace Utilities
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using AudioAdapter = MultichannelAsioRenderer.AudioAdapter;

    /// <summary>
    /// Description of DsReferenceClock.
    /// </summary>
    public class DsReferenceClock : DirectShow.IReferenceClock, IDisposable
    {
        private bool _init;
        private bool _threadFinished;
        /// <summary>
        /// Last performance counter reading; the next reading minus this gives the counts elapsed
        /// since then.
        /// </summary>
        private ulong _lastTime;
        /// <summary>
        /// Performance counter ticks per second, used to turn elapsed counts into seconds.
        /// </summary>
        private ulong _freq;
        /// <summary>
        /// Clock time in 100 ns units, set to 0 on the first reading.
        /// </summary>
        private ulong _currentTime;
        /// <summary>
        /// The part of a 100 ns unit not yet added to _currentTime.
        /// </summary>
        private double _fraction;
        /// <summary>
        /// Static, so every instance shares it; 1.0 runs at real speed and 0.0 stops the clock from
        /// advancing.
        /// </summary>
        private static double _playRate;
        /// <summary>
        /// Number of 100 ns units in one second.
        /// </summary>
        private const long TIME_FACTOR= 10000000;

        private Thread thread;
        private readonly List<AdvisePacket> adviseList = new List<AdvisePacket>();
        private SpinWait spinWait;

#region P/Invoke
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out ulong lpPerformanceCount);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool QueryPerformanceFrequency(out ulong lpFrequency);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr OpenEvent(uint dwDesiredAccess, bool bInheritHandle, string lpName);

        [DllImport("Kernel32.dll")]
        private static extern bool SetEvent(IntPtr hEvent);
#endregion

        public DsReferenceClock()
        {
            // The clock cannot run without the performance counter, so construction fails instead.
            if (!QueryPerformanceFrequency(out _freq))
            {
                throw new Win32Exception("Performancecounter timer not supported by the operating system!");
            }
            _playRate = 1.0;
            _init = false;
            _threadFinished = false;

            this.thread = new Thread(TimerThreadFunc);
            this.thread.IsBackground = true;
            this.thread.Start();
            AudioAdapter.Instance._LOGSRV.SendString("Reference Clock started...");
        }

        public void Reset()
        {
            // Pending advises are dropped without their events being set.
            lock (adviseList)
                adviseList.Clear();
        }

        private void DeleteAdvisePacket(int adviseCookie)
        {
            lock (adviseList)
            {
                // Only the first packet with this cookie is removed; an unknown cookie changes
                // nothing.
                var tmp = adviseList.Find(item => item.AdviseCookie == adviseCookie);
                if (tmp != null)
                    adviseList.Remove(tmp);
            }
        }

        public static double PlayRate
        {
            get { return _playRate; }
            set {
                // Negative rates are clamped to 0, which freezes the clock rather than running it
                // backwards.
                if (value < 0.0)
                    _playRate = 0.0;
                else
                    _playRate = value;
            }
        }

        //time in units of 100 ns
        private ulong GetPrivateTime()
        {
            ulong realTime;
            // The first call only records the counter, so the clock starts at 0 from that moment.
            if (!_init)
            {
                _init = true;
                QueryPerformanceCounter(out realTime);
                _lastTime = realTime;
                _currentTime = 0;				//start at time 0
            }
            else
            {
                lock (adviseList)		//need to be atomic since currentTime and lastTime are members, see http://msdn.microsoft.com/en-us/magazine/cc164139.aspx
                {
                    QueryPerformanceCounter(out realTime);
                    ulong timeElapsed = realTime - _lastTime;
                    _lastTime = realTime;
                    double deltaT = (double)timeElapsed / _freq;		//time passed in seconds
                    // The fraction of a unit is carried to the next call, so short calls lose no time.
                    double units = deltaT * TIME_FACTOR * _playRate + _fraction;
                    _currentTime += (ulong)units;		//currentTime is in 100 ns
                    // For example, at rate 0.5 and 10,000,000 ticks per second, 3 ticks give 1.5
                    // units: 1 is added and 0.5 is kept. The next 3 ticks give 1.5 + 0.5 = 2.0, so
                    // 2 are added and 0 is kept.
                    _fraction = units - Math.Floor(units);
                }
            }
            return _currentTime;
        }
        #region IReferenceClock interface members

        public int GetTime(out long pTime)
        {
            pTime = (long)GetPrivateTime();
            return 0;
        }

        private void TimerThreadFunc()
        {
            while (!_threadFinished)
            {
                ulong ct = GetPrivateTime();		//current time in stream
                lock (adviseList)
                {
                    // The loop runs from the end so that RemoveAt does not shift entries that have
                    // not been checked yet.
                    for (int i = adviseList.Count - 1; i >= 0; i--)
                    {
                        AdvisePacket adv = adviseList[i];
                        //Normal Advise
                        if (!adv.Periodic && ct >= (ulong)adv.RefTime)
                        {
                            adviseList.RemoveAt(i);
                            SetEvent(adv.Event);
                        }
                        //Periodic Advise
                        if (adv.Periodic && ct >= (ulong)adv.PeriodicRefTime)
                        {
                            // Periodic packets stay in the list; the packet's own methods are
                            // called to advance and signal it.
                            adv.IncrementRefCounter();
                            adv.SignalWaitHandle();
                        }
                    }
                }
                // Spins briefly and then yields between passes, so the loop does not hold the CPU
                // at full load.
                spinWait.SpinOnce();
            }
        }

        public int AdviseTime(long baseTime, long streamTime, IntPtr hEvent, out int pdwAdviseCookie)
        {
            pdwAdviseCookie = 0;
            // For example, a base of 1,000,000 and a stream time of 500,000 give 1,500,000, which
            // is 0.15 s of clock time.
            long refTime = baseTime + streamTime;
            // At rate 0 the clock never reaches a future time, so the event is set at once and the
            // cookie stays 0.
            if (PlayRate == 0.0)
            {
                SetEvent(hEvent);
                return 0;
            }

            AdvisePacket packet = new AdvisePacket(refTime, hEvent);

            lock (adviseList)
                adviseList.Add(packet);	//advise event

            pdwAdviseCookie = packet.AdviseCookie;
            return 0;
        }

        public int Unadvise(int dwAdviseCookie)
        {
            DeleteAdvisePacket(dwAdviseCookie);
            return 0;
        }

        public int AdvisePeriodic(long startTime, long periodTime, IntPtr hSemaphore, out int pdwAdviseCookie)
        {
            pdwAdviseCookie = 0;
            AdvisePacket packet = new AdvisePacket(startTime, periodTime, hSemaphore);
            lock (adviseList)
                adviseList.Add(packet);	//advise event
            pdwAdviseCookie = packet.AdviseCookie;
            return 0;
        }

        #endregion

        public void Dispose()
        {
            // The thread checks this flag once per pass, and Join waits for the current pass to
            // finish.
            _threadFinished = true;
            if (thread != null)
            {
                thread.Join();
                thread = null;
            }
        }

        ~DsReferenceClock()
        {
            Dispose();
        }
    }
}
