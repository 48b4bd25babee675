using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    /// <summary>
    /// Remove info that is included in pair of events - only a single one would suffice
    /// </summary>
    public class RemovePairsFilter : BaseFilter
    {
        /// <summary>
        /// Holds one entry back; it is forwarded only when a different entry follows.
        /// </summary>
        private Entry _last;

        public RemovePairsFilter(IStatistics parent) : base(parent)
        {
        }

        public override void Record(Entry entry)
        {
            lock (this)
            {
                if (null == _last)
                {
                    _last = entry;
                    return;
                }

                // Reference equality: the same Entry object recorded twice cancels both.
                if ( _last == entry)
                {
                    _last = null;
                    return;
                }

                // The held entry is lost on Dispose if nothing follows it.
                Parent.Record(_last);
                _last = entry;
            }
        }
    }
}
