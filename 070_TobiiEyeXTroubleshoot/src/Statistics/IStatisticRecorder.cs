/*
 * Contract holding usage statistics, recording keyed events with arguments, and submitting them.
 */
using Tobii.Statistics.Client.Engine;

namespace Tobii.EyeX.Troubleshoot.Statistics
{
    public interface IStatisticRecorder
    {
        UsageStatistics Statistics { get; set; }

        void Record(string key, params object[] arguments);

        void Submit();
    }
}
