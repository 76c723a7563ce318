/*
 * Measures elapsed UTC ticks, each 100 ns, since construction or the last Reset, shifted by an
 * offset.
 */
using System;
using System.Runtime.InteropServices;

namespace Utilities
{
    [ComVisible(false)]
    public class TimerClock
    {
        private long m_start;
        private long timeOffset;

        public long mStart
        { get { return m_start; } }

        public long Time
        {
            get
            {
                return System.DateTime.UtcNow.Ticks - m_start + timeOffset;
            }
        }

        public TimerClock()
        {
            m_start = System.DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// After Reset(x), Time reads x immediately and grows from there; one second later it is x
        /// + 10,000,000.
        /// </summary>
        public void Reset(long currentTime)
        {
            m_start = System.DateTime.UtcNow.Ticks;
            timeOffset = currentTime;
        }
    }
}
