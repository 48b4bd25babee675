/*
 * Drops entries whose level is above the parent manager's current recording level and forwards the
 * rest unchanged.
 */
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class PermissionCheckFilter : BaseFilter
    {
        public PermissionCheckFilter(IStatistics parent) : base(parent)
        {
        }

        public override void Record(Entry entry)
        {
            if (entry.Level > Parent.Manager.CurrentRecordingLevel)
                return;
            Parent.Record(entry);
        }
    }
}
