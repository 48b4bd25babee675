/*
 * Holds one entry back. When the next entry is the same by ==, both are discarded; otherwise the
 * held entry goes to the parent and the new one is held.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Filters.External
{
    /// <summary>
    ///     Removes pairs of the same entry recorded directly after each other.
    /// </summary>
    public class RemovePairsFilter : BaseFilter
    {
        private Entry _last;

        public RemovePairsFilter(IStatistics parent) : base(parent)
        {
        }

        public override void Record(Entry entry)
        {
            lock (this)
            {
                if (_last == null)
                {
                    _last = entry;
                    return;
                }

                // Example: a, a, b forwards nothing yet and holds b; a, b forwards a.
                if (_last == entry)
                {
                    _last = null;
                    return;
                }

                Parent.Record(_last);
                _last = entry;
            }
        }
    }
}
