/*
 * Exposes the path that statistics database creation falls back to.
 */
namespace Tobii.Tech.NETCommon.Logging.Statistics
{
    public interface IStatisticsDatabasePath
    {
        string DatabasePath { get; }
    }
}
