/*
 * Adds consent control to the statistics recorder, reading and changing whether statistics may be
 * collected, through the instance created by Init.
 */
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Statistics;

namespace Tobii.Experience.Logging.Statistics
{
    public class StatisticsRecorderAndConsentController : StatisticsRecorder, IStatisticsRecorderAndConsentController
    {
        private const string ApiKey = "YOUR_STATISTICS_API_KEY";

        public StatisticsRecorderAndConsentController(IUsageStatisticsFactory usageStatisticsFactory) :
            base(usageStatisticsFactory)
        {
        }

        public virtual bool GetAllowStatistics()
        {
            return Instance?.GetAllowStatistics() ?? false;
        }

        public virtual bool SetAllowStatistics(bool value)
        {
            // With no instance, null is compared with OK, so the result is false; otherwise it is
            // true only when the library returns TSTATS_RESULT_OK.
            return Instance?.SetAllowStatistics(value, ApiKey) == tstats_result_t.TSTATS_RESULT_OK;
        }
    }
}
