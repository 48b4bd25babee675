/*
 * Declares how to record a keyed statistic with arguments, once per session.
 */
namespace Tobii.Tech.NETCommon.Logging.Statistics
{
    public interface IRecordSessionStatistics
    {
        void RecordOncePerSession(string key, params object[] arguments);
    }
}
