using System;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.Tech.NETCommon.Mathematics.Tests
{
    public class FilterTests
    {
        [Fact]
        public void OneEuroFilterPassesTheFirstSampleAndSmoothsAJump()
        {
            var filter = new OneEuroFilter2d();

            Assert.Equal(new Vector2(5, 5), filter.Filter(5, 5, 10000));
            var afterJump = filter.Filter(15, 5, 20000);
            Assert.InRange(afterJump.X, 5.5, 10);
            Assert.Equal(5, afterJump.Y, 5);

            // A repeated timestamp cannot give a rate, so the last output comes back unchanged.
            Assert.Equal(afterJump, filter.Filter(100, 100, 20000));

            var settled = afterJump;
            for (long t = 30000; t <= 1000000; t += 10000)
            {
                settled = filter.Filter(15, 5, t);
            }
            Assert.Equal(15, settled.X, 2);
        }

        [Fact]
        public void TimeAndSpeedWeightedFilterDampsASingleJump()
        {
            var filter = new TimeAndSpeedWeightedFilterImproved(TimeSpan.FromMilliseconds(100));
            ITimestampedData<Vector2> output = null;
            for (var t = 0; t <= 20; t += 10)
            {
                output = filter.Process(new TimestampedData<Vector2> { Timestamp = t, Data = new Vector2(100, 50) });
            }
            Assert.Equal(new Vector2(100, 50), output.Data);

            output = filter.Process(new TimestampedData<Vector2> { Timestamp = 30, Data = new Vector2(110, 50) });
            Assert.Equal(30, output.Timestamp);
            Assert.InRange(output.Data.X, 100.0001, 105);
            Assert.Equal(50, output.Data.Y, 9);

            // Points older than the window are dropped, so a still gaze is followed again.
            filter.Process(new TimestampedData<Vector2> { Timestamp = 200, Data = new Vector2(110, 50) });
            output = filter.Process(new TimestampedData<Vector2> { Timestamp = 210, Data = new Vector2(110, 50) });
            Assert.Equal(110, output.Data.X, 9);
        }
    }
}
