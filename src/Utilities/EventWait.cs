using System;
using System.Diagnostics;
using System.Threading;

namespace Utilities
{
    /// <summary>
    /// A managed wait event. Every Set pulses one shared monitor, so a thread can wait for any of
    /// several events.
    /// </summary>
    public class EventWait : IDisposable
    {
        private static readonly object signal = new object();
        private volatile bool isSet;

        protected EventWait(bool initialState)
        {
            isSet = initialState;
        }

        public void Set()
        {
            lock (signal)
            {
                isSet = true;
                Monitor.PulseAll(signal);
            }
        }

        public void Reset()
        {
            isSet = false;
        }

        public bool WaitOne(int millisecondsTimeout)
        {
            return WaitAny(new[] { this }, millisecondsTimeout) == 0;
        }

        /// <summary>
        /// Returns the index of the first event that is set, or WaitHandle.WaitTimeout once the
        /// timeout (in ms, -1 for none) has passed.
        /// </summary>
        public static int WaitAny(EventWait[] events, int millisecondsTimeout)
        {
            var elapsed = Stopwatch.StartNew();
            lock (signal)
            {
                while (true)
                {
                    for (int i = 0; i < events.Length; i++)
                    {
                        if (events[i] != null && events[i].isSet)
                        {
                            return i;
                        }
                    }
                    long remaining = millisecondsTimeout - elapsed.ElapsedMilliseconds;
                    if (millisecondsTimeout != Timeout.Infinite && remaining <= 0)
                    {
                        return WaitHandle.WaitTimeout;
                    }
                    Monitor.Wait(signal, millisecondsTimeout == Timeout.Infinite ? Timeout.Infinite : (int)remaining);
                }
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>An event that stays set until Reset.</summary>
    public class ManagedManualResetEvent : EventWait
    {
        public ManagedManualResetEvent(bool initialState) : base(initialState)
        {
        }
    }
}
