/*
 * Compares each entry with the previous one by ID and element-wise argument Equals, and forwards
 * it unless both match. The first entry is always forwarded.
 */
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    /// <summary>
    /// Drops an entry equal to the one just before it; calls are locked, so concurrent calls see a
    /// consistent last entry.
    /// </summary>
    public class RemoveDirectDuplicatesFilter : BaseFilter
    {
        private Entry _last;
        private readonly object _sync = new object();

        public RemoveDirectDuplicatesFilter(IStatistics parent) : base(parent)
        {
        }

        public override void Record(Entry entry)
        {
            lock (_sync)
            {
                var skip = false;
                try
                {
                    if (_last == null)
                        return;

                    if (_last.ID != entry.ID)
                        return;

                    // Null arguments match only null, so an entry with none after one with none is
                    // skipped.
                    if (_last.Arguments == null)
                    {
                        if (entry.Arguments == null)
                            skip = true;
                        return;
                    }

                    if (entry.Arguments == null || _last.Arguments.Length != entry.Arguments.Length)
                        return;

                    for (var i = 0; i < _last.Arguments.Length; i++)
                    {
                        var arg = _last.Arguments[i];
                        if (arg == null && entry.Arguments[i] != null)
                            return;

                        // Two null elements count as equal; otherwise Equals decides, so boxed 1
                        // and 1L differ.
                        if (arg != null || entry.Arguments[i] != null)
                            if (!arg.Equals(entry.Arguments[i]))
                                return;
                    }

                    skip = true;
                }
                finally
                {
                    // Every return above still passes through here, so the incoming entry always
                    // becomes the new comparison base and is forwarded unless it was found equal.
                    _last = entry;

                    if (!skip)
                        Parent.Record(entry);
                }
            }


        }
    }
}
