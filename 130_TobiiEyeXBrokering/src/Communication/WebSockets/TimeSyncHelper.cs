using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Brokering.Communication.WebSockets
{
  public class TimeSyncHelper
  {
    /// <summary>
    /// Blocks the calling thread for at least the 20 ms sampling window.
    /// </summary>
    public static double GetTimeDiff() => TimeSyncHelper.GetTimeDiffAsync().Result;

    /// <summary>
    /// Gets the difference between the Unix timestamp and the ARTC timestamp (unix - artc) 
    /// Samples for more than 20ms, until an odd number of samples is taken, and returns the median.
    /// </summary>
    /// <returns>The tiem difference between the two timestamps in ms.</returns>
    public static Task<double> GetTimeDiffAsync()
    {
      return Task.Run(delegate ()
      {
        const int requestDelayInMs = 20;  // minimum sampling duration in ms

        Timestamper timestamper = new Timestamper();
        var records = new List<double>();
        double start = timestamper.GetTimestampMs();

        while (true)
        {
          double currentArtcMs = timestamper.GetTimestampMs();
          // Both sides are in milliseconds; a positive result means the Unix time is ahead of the
          // tracker timestamp.
          double diffMs = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds - currentArtcMs;
          records.Add(diffMs);

          // Stop once enough time has passed and the sample count is odd
          if (currentArtcMs - start > requestDelayInMs && records.Count % 2 == 1)
            break;
          Thread.Sleep(1);
        }

        records.Sort();
        // The median of sorted samples ignores outliers from a thread being preempted between the
        // two clock reads.
        return records[records.Count / 2];
      });
    }
  }
}
