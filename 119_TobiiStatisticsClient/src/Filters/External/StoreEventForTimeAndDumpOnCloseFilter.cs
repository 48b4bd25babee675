/*
 * Buffers entries instead of forwarding them, keeping only those whose time lies within the window
 * of the parent timer's current UTC time. Flush replays the buffer to the parent between start and
 * end marker entries, then empties it. Disposal flushes before disposing the parent.
 */
using System.Collections.Generic;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Filters.External
{
    public class StoreEventForTimeAndDumpOnCloseFilter : BaseFilter
    {
        private readonly double _timeInMS;
        private readonly LinkedList<Entry> _store = new LinkedList<Entry>();

        public StoreEventForTimeAndDumpOnCloseFilter(IStatistics parent, double timeInS) : base(parent)
        {
            // Example: a window of 30 seconds becomes 30000 ms.
            _timeInMS = timeInS*1000;
        }

        public override void Record(Entry entry)
        {
            lock (_store)
            {
                _store.AddLast(entry);

                // Eviction looks only at the front of the list and stops at the first entry still
                // inside the window; later entries are not examined.
                for (;;)
                {
                    var current = _store.First;
                    if (current == null)
                        return;
                    if ((Parent.Timer.UTCTimeNow() - current.Value.Time).TotalMilliseconds <= _timeInMS)
                        return;

                    _store.RemoveFirst();
                }
            }
        }

        public void Flush()
        {
            lock (_store)
            {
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
            Flush();
            Parent.Dispose(); // delegates to parent
        }
    }
}
