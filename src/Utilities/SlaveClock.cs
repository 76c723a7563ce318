/*
 * Records a foreign time, a start time and a TimerClock; it only stores these three values.
 */
namespace Utilities
{
    public class SlaveClock
    {
        private long foreignTime;
        private long startTime;
        private TimerClock masterClock;

        public SlaveClock(long foreignTime, long startTime, TimerClock masterClock)
        {
            this.foreignTime = foreignTime;
            this.startTime = startTime;
            this.masterClock = masterClock;
        }
    }
}
