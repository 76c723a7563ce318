using System;
using Utilities;
using Xunit;

namespace Tests
{
    // The PID controller drives the rate matching of every renderer (MultichannelAsioRenderer.RateMatch).
    public class PidControllerTests
    {
        [Fact]
        public void CorrectionFollowsTheErrorAndIsClampedToTheOutputRange()
        {
            var pid = new PidController(0.0000001, 0, 0.00001, 0.01, -0.01);

            // Read time 1 ms behind the stream time: a small positive correction (speed up).
            pid.SetPoint = 10000000;
            pid.ProcessVariable = 10000000;
            pid.ProcessVariable = 9990000;
            double behind = pid.ControlVariable(TimeSpan.FromTicks(100000));
            Assert.True(behind > 0 && behind < 0.01);

            // Far ahead of the stream time: the correction is limited to OutputMin.
            pid.ProcessVariable = 20000000;
            Assert.Equal(-0.01, pid.ControlVariable(TimeSpan.FromTicks(100000)));

            // No time since the last update: still a number within the range.
            pid.ProcessVariable = 20000000;
            Assert.Equal(-0.01, pid.ControlVariable(TimeSpan.Zero));
        }
    }
}
