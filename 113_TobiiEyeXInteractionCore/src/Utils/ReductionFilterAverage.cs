/*
 * Keeps a sliding time window of recent 2D samples and throttles callers. Filter stamps each input
 * with the statistics manager's elapsed time, prunes samples that have left the window, sums the
 * rest, and returns true at most once per window length.
 */
namespace Tobii.EyeX.Interaction.Core.Utils
{
  using Tobii.Tech.NETCommon.Mathematics;
  using Statistics.Client.Common;
  using System.Collections.Generic;

  public class ReductionFilterAverage
  {
    private readonly LinkedList<BacklogEntry> _backlog;
    private readonly IStatisticsManager _manager;
    private readonly int _ms;

    public ReductionFilterAverage(IStatisticsManager manager, int ms)
    {
      _backlog = new LinkedList<BacklogEntry>();
      _manager = manager;
      _ms = ms;
    }

    private long lastReturned;

    /// <summary>
    /// Returns true only when more than _ms has passed since the last true result; lastReturned
    /// starts at 0, so with _ms = 100, calls at 150, 200 and 251 give true, false, true. The output
    /// receives the input sample.
    /// </summary>
    public bool Filter(Vector2 input, out Vector2 output)
    {
      var elapsed = _manager.Elapsed();
      var entry = new BacklogEntry(elapsed, input);

      lock (_backlog)
      {
        _backlog.AddLast(entry);
        var filteredList = new LinkedList<BacklogEntry>();
        var current = _backlog.Last;
        while (current != null)
        {
          // A sample exactly _ms old is dropped: with _ms = 100 and elapsed 500, a sample at 400
          // is removed and one at 401 is kept. The walk visits every node, not just the oldest
          // ones.
          if (current.Value.Time > elapsed - _ms)
          {
            filteredList.AddLast(current.Value);
            current = current.Previous;
          }
          else
          {
            var prev = current.Previous;
            _backlog.Remove(current);
            current = prev;
          }
        }

        var sum = new Vector2();

        foreach (var item in filteredList)
        {
          sum.X += item.Entry.X;
          sum.Y += item.Entry.Y;
        }

        sum.X /= filteredList.Count;
        sum.Y /= filteredList.Count;
        output = input;
      }

      if (lastReturned + _ms < elapsed)
      {
        lastReturned = elapsed;
        return true;
      }

      return false;
    }
  }


  class BacklogEntry
  {
    public long Time;
    public Vector2 Entry;

    public BacklogEntry(long elapsed, Vector2 input)
    {
      Time = elapsed;
      Entry = input;
    }
  }
}
