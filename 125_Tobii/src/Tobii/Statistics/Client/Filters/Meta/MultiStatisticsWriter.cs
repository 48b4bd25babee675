/*
 * A sink that accepts and discards every entry: Record and Dispose do nothing, and RecordingLevel
 * and Timer have no setter, so they keep their default values.
 */
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

using Tobii.Statistics.Client.Engine;
using Tobii.Statistics.Client.Filters.External;

namespace Tobii.Statistics.Client.Filters.Meta
{
    public class MultiStatisticsWriter : IStatistics
    {
        public void Dispose()
        {
        }

        public void Record(Entry entry)
        {
        }

        public Level RecordingLevel { get; }
        public ITimer Timer { get; }
    }
}
