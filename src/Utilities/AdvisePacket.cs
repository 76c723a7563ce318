/*
 * Holds one timing request. It is either a one-shot wake-up at RefTime that carries an event
 * handle, or a periodic request starting at RefTime that releases a semaphore each period. Each
 * packet takes a cookie from a counter shared by all instances. The periodic due time advances
 * each time the owner calls IncrementRefCounter.
 */
using System;
using System.Runtime.InteropServices;

namespace Utilities
{
    internal class AdvisePacket
    {
        private long refCounter = 0;
        private IntPtr hSemaphore = IntPtr.Zero;
        private static int _ADVICETOKENCOUNTER = 0;

        public bool Periodic { get; }

        public long RefTime { get; }

        public long PeriodTime { get; }

        public int AdviseCookie { get; }

        /// <summary>
        /// For example, RefTime 1000 and PeriodTime 500 give 2000 after two increments.
        /// </summary>
        public long PeriodicRefTime => RefTime + refCounter * PeriodTime;

        public IntPtr Event { get; } = IntPtr.Zero;

        [DllImport("kernel32", EntryPoint = "ReleaseSemaphore", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.VariantBool)]
        private static extern bool NT_ReleaseSemaphore(UInt32 hHandle, Int32 lReleaseCount, out Int32 lpPreviousCount);

        public AdvisePacket(long refTime, IntPtr hEvent)
        {
            Periodic = false;
            RefTime = refTime;
            Event = hEvent;
            // Interlocked.Increment minus one hands out 0, 1, 2 and so on, with no duplicates
            // across threads.
            AdviseCookie = System.Threading.Interlocked.Increment(ref _ADVICETOKENCOUNTER) - 1;
        }

        public AdvisePacket(long startTime, long periodTime, IntPtr hSemaphore)
        {
            Periodic = true;
            RefTime = startTime;
            PeriodTime = periodTime;
            Event = IntPtr.Zero;
            this.hSemaphore = hSemaphore;
            AdviseCookie = System.Threading.Interlocked.Increment(ref _ADVICETOKENCOUNTER) - 1;
        }

        public void SignalWaitHandle()
        {
            // Only periodic packets hold a semaphore, so one-shot packets do nothing here. Each
            // call releases one count.
            if (hSemaphore != IntPtr.Zero)
                NT_ReleaseSemaphore((UInt32)(int)hSemaphore, 1, out _);
        }

        public long IncrementRefCounter()
        {
            refCounter++;
            return refCounter;
        }
    }
}
