/*
 * Declares how to record a statistic under a key, with any number of arguments.
 */
namespace Tobii.Tech.NETCommon.Logging.Statistics
{
    public interface IRecordStatistics
    {
        void Record(string key, params object[] arguments);
    }
}
