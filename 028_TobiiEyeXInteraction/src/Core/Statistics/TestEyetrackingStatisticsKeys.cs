/*
 * Statistics keys for starting, closing and recalibrating the eye tracking test, all under
 * usages.testeyetracking.
 */
namespace Tobii.EyeX.Interaction.Core.Statistics
{
    public static class TestEyetrackingStatisticsKeys
    {
        public const string UsagesTestEyetrackingStarted = "usages.testeyetracking.started";
        public const string UsagesTestEyetrackingClosed = "usages.testeyetracking.closed";
        public const string UsagesTestEyetrackingRecalibrate = "usages.testeyetracking..recalibrate.started";
    }
}
