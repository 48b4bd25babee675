/*
 * Passes construction straight to BaseFilter and overrides nothing, so it acts exactly as the base
 * filter.
 */
using JetBrains.Annotations;
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class TimeStamper : BaseFilter
    {
        public TimeStamper([NotNull] IStatistics parent) : base(parent)
        {
        }
    }
}
