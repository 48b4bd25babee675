using System;
using Tobii.Statistics;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Tech.NETCommon.Logging.Statistics
{
    /// <summary>
    /// Provides functionality for statistic common tasks and controls whether the
    /// customer allows collecting statistics.
    /// </summary>
    public class StatisticsRecorderAndConsentController : StatisticsRecorder, IStatisticsRecorderAndConsentController
    {
        /// <summary>
        /// DO NOT CHANGE THIS ONE.
        /// </summary>
        private const string ApiKey = "YOUR_STATISTICS_API_KEY";

        /// <param name="usageStatisticsFactory">The <see cref="IUsageStatisticsFactory"/> to use.</param>
        public StatisticsRecorderAndConsentController(IUsageStatisticsFactory usageStatisticsFactory) : base(usageStatisticsFactory)
        {
        }

        /// <returns>Boolean indicating if customer is allowing us to collect statistics</returns>
        public virtual bool GetAllowStatistics()
        {
            // Without an instance, consent counts as not given.
            return Instance?.GetAllowStatistics() ?? false;
        }

        /// <param name="value">Boolean</param>
        /// <returns>OK or fail</returns>
        public virtual bool SetAllowStatistics(bool value)
        {
            var instance = Instance;
            if (instance == null)
            {
                return false;
            }

            // The constant key is passed along with every consent change.
            var result = instance.SetAllowStatistics(value, ApiKey);

            // Any result other than TSTATS_RESULT_OK counts as failure.
            return result == tstats_result_t.TSTATS_RESULT_OK;
        }
    }
}
