/*
 * Exposes one read-only path, which IStatisticsRecorder.Init takes as defaultDatabasePath.
 */
namespace Tobii.Experience.Logging.Abstractions.Statistics
{
    public interface IStatisticsDatabasePath
    {
        string DatabasePath { get; }
    }
}
