/*
 * Forwards entries unchanged but makes disposal a no-op, so the parent outlives this wrapper.
 */
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    internal class CloseInhibitionFilter : BaseFilter
    {
        public CloseInhibitionFilter(IStatistics parent) : base(parent)
        {
        }

        protected override void Dispose(bool x)
        {
        }
    }
}
