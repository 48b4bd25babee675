/*
 * Drops an entry when it repeats the one just before it: same ID, and argument arrays that are
 * both null or equal position by position. Every other entry goes to the parent, and the lock
 * keeps comparison and update together.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Filters.External
{
    public class RemoveDirectDuplicatesFilter : BaseFilter
    {
        /// <summary>
        /// Updated even when the entry is dropped, so a run of identical entries forwards only the
        /// first.
        /// </summary>
        private Entry _last;

        public RemoveDirectDuplicatesFilter(IStatistics parent) : base(parent)
        {
        }

        public override void Record(Entry entry)
        {
            lock (this)
            {
                var remove = false;
                // Each early return still runs the finally block, which stores the entry as last
                // and forwards it unless it was judged a duplicate. Example: A(1), A(1), A(2)
                // forwards A(1) and A(2).
                try
                {
                    if (_last == null) // nothing to compare to
                        return;

                    if (_last.ID != entry.ID)
                        return;

                    if (_last.Arguments == null) // was null when recording
                    {
                        if (entry.Arguments == null)
                            remove = true;

                        return;
                    }

                    if (entry.Arguments == null || _last.Arguments.Length != entry.Arguments.Length)
                        return;

                    for (var i = 0; i < _last.Arguments.Length; i++)
                    {
                        var oldArg = _last.Arguments[i];

                        // A null argument matches only null in the same slot; other values use
                        // Equals, so a boxed 1 and 1L differ.
                        if (oldArg == null)
                        {
                            if (entry.Arguments[i] != null)
                                return;
                            else
                                continue;
                        }

                        if (!oldArg.Equals(entry.Arguments[i]))
                            return;
                    }

                    remove = true;
                }
                finally
                {
                    _last = entry;
                    if (!remove)
                        Parent.Record(entry);
                }
            }
        }
    }
}
