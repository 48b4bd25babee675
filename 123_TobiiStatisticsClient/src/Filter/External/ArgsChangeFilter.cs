/*
 * Forwards an entry only when its arguments differ from the last forwarded arguments for the same
 * ID, keeping one record per ID under a lock. A new ID, a change between null and non-null, or a
 * different length always forwards.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    /// <summary>
    /// Remove entry with same ID and with same arguments
    /// </summary>
    public class ArgsChangeFilter : BaseFilter
    {
        internal readonly Dictionary<string, object[]> Last = new Dictionary<string, object[]>();

        public ArgsChangeFilter(IStatistics parent) : base(parent)
        {
        }

        private void Update(Entry entry)
        {
            Last[entry.ID] = entry.Arguments;
            Parent.Record(entry);
        }

        public override void Record(Entry entry)
        {
            lock (Last)
            {
                object[] arguments;
                if (!Last.TryGetValue(entry.ID, out arguments))
                {
                    Update(entry);
                    return;
                }

                if (entry.Arguments == null && arguments == null)
                    return;

                if (entry.Arguments != null && arguments != null)
                {
                    if (entry.Arguments.Length != arguments.Length)
                    {
                        Update(entry);
                        return;
                    }

                    // Compares arguments as sets. For example, [1,2] after [2,1] is dropped, while
                    // [1,1] after [1,2] gives intersect 1 and union 2 and is forwarded.
                    if (entry.Arguments.Intersect(arguments).Count() != entry.Arguments.Union(arguments).Count())
                        Update(entry);

                    return;
                }

                Update(entry);
            }
        }
    }
}
