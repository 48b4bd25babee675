/*
 * Holds recorded entries in a sliding time window measured on the manager's elapsed clock, and
 * forwards nothing until Flush replays the whole buffer to the parent between start and end marker
 * entries. Record, Flush and disposal all lock the same list, so appends, trimming and replay
 * never interleave.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class StoreEventForTimeAndDumpOnCloseFilter : BaseFilter
    {
        private readonly double _timeInMS;
        private readonly LinkedList<Entry> _store = new LinkedList<Entry>();

        public StoreEventForTimeAndDumpOnCloseFilter([NotNull] IStatistics parent, double timeInS) : base(parent)
        {
            _timeInMS = timeInS * 1000.0;
        }

        public override void Record(Entry entry)
        {
            lock (_store)
            {
                _store.AddLast(entry);

                while (true)
                {
                    var first = _store.First;
                    if (first == null) break;

                    // Trims from the oldest end: with a 30 s window (_timeInMS 30000) and Elapsed
                    // at 50000, an entry stamped 19000 is dropped (31000 > 30000) while one at
                    // 20000 stays (not strictly greater).
                    if (!(Parent.Manager.Elapsed() - first.Value.Time > _timeInMS)) break;

                    _store.RemoveFirst();
                }
            }
        }

        public void Flush()
        {
            lock (_store)
            {
                // The start marker carries the buffered count, so the replayed batch can be told
                // apart from live entries.
                Parent.Record("meta.filter.storeevent.flush.start", Level.GeneralStats, _store.Count);

                foreach (var entry in _store)
                {
                    Parent.Record(entry);
                }

                Parent.Record("meta.filter.storeevent.flush.end", Level.GeneralStats);
                _store.Clear();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Flushing before disposing the parent lets buffered entries reach the parent while it
            // is still open.
            Flush();
            Parent.Dispose();
        }
    }
}
