/*
 * Drops entries whose ID is in the given list, where null means an empty list, and forwards all
 * others to the parent.
 */
using System.Linq;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class RemoveByIDFilter : BaseFilter
    {
        private readonly string[] _IDs;

        public RemoveByIDFilter(IStatistics parent, string[] IDs) : base(parent)
        {
            _IDs = IDs ?? new string[] { };
        }

        public override void Record(Entry entry)
        {
            lock (this)
            {
                if (_IDs.Contains(entry.ID))
                    return;
            }
            Parent.Record(entry);
        }
    }
}
