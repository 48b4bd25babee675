namespace Tobii.EyeX.Interaction.Core.Snooze
{
    /// <summary>
    /// The statistics keys recorded for a feature's snooze: when it starts and when it is
    /// prolonged.
    /// </summary>
    public class SnoozeClientInfo
    {
        public string SnoozeStartedStatisticsKey { get; set; }

        public string SnoozeTimeIncreasedStatisticsKey { get; set; }
    }
}
