/*
 * Base decorator: Record, Dispose and Manager all go to the wrapped parent, so a subclass
 * overrides Record to drop, reroute or observe entries and inherits the rest.
 */
using Tobii.Statistics.Client.Common;

namespace Tobii.Statistics.Client.Filter.External
{
    public class BaseFilter : IStatistics
    {
        protected IStatistics Parent;

        public BaseFilter(IStatistics parent)
        {
            Parent = parent;
        }

        #region Implementation of IStatistics
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool x)
        {
            Parent.Dispose();
        }

        public virtual void Record(Entry entry)
        {
            Parent.Record(entry);
        }

        public IStatisticsManager Manager { get { return Parent.Manager; } }

        #endregion
    }
}
