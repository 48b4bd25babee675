/*
 * Estimates the offset between wall-clock time since the Unix epoch and the value of
 * Timestamper.GetTimestampMs. It samples both clocks repeatedly, about once per millisecond, for a
 * little over 20 ms and returns the median sample. GetTimeDiff blocks the calling thread until the
 * async version finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Brokering.Communication.WebSockets
{
    public class TimeSyncHelper
    {
        public static double GetTimeDiff()
        {
            return GetTimeDiffAsync().Result;
        }

        public static Task<double> GetTimeDiffAsync()
        {
            return Task.Run(() =>
            {
                var timestamper = new Timestamper();
                var times = new List<double>();
                var start = timestamper.GetTimestampMs();

                while (true)
                {
                    var mid = timestamper.GetTimestampMs();
                    // Each sample is the epoch-based UTC time in milliseconds minus the
                    // timestamper reading taken just before it.
                    var diff = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds - mid;
                    times.Add(diff);

                    // Stopping only on an odd count makes times.Count / 2 the exact middle
                    // element. For example, 23 samples give index 11.
                    if (mid - start > 20 && times.Count % 2 == 1)
                    {
                        break;
                    }

                    Thread.Sleep(1);
                }

                times.Sort();
                var median = times[times.Count / 2];

                return median;
            });
        }
    }
}
