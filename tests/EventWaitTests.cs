/*
 * Checks EventWait.WaitAny over two ManagedManualResetEvents: with none set it returns WaitTimeout
 * after about the timeout, it returns the index of one set 50 ms later by a task, and Reset clears
 * that event.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Utilities;
using Xunit;

namespace Tests
{
    // The filter's Pause waits on its channels' padding events with EventWait.WaitAny.
    public class EventWaitTests
    {
        [Fact]
        public void WaitAnyReturnsTheEventThatIsSetOrTimesOut()
        {
            var first = new ManagedManualResetEvent(false);
            var second = new ManagedManualResetEvent(false);
            var events = new EventWait[] { first, second };

            var watch = Stopwatch.StartNew();
            Assert.Equal(WaitHandle.WaitTimeout, EventWait.WaitAny(events, 100));
            // 90 rather than 100 allows for timer granularity.
            Assert.True(watch.ElapsedMilliseconds >= 90);

            Task.Delay(50).ContinueWith(t => second.Set());
            Assert.Equal(1, EventWait.WaitAny(events, 5000));

            second.Reset();
            Assert.False(second.WaitOne(0));
        }
    }
}
