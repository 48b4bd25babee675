namespace Tobii.Experience.Logging.Abstractions.Statistics
{
    public interface IStatisticsRecorderAndConsentController : IStatisticsRecorder
    {
        /// <summary>
        /// The user may turn statistics on or off in our UI.
        /// </summary>
        /// <returns>Whether user has enabled statistics.</returns>
        bool GetAllowStatistics();

        /// <summary>
        /// The user may set statistics on or off in our UI.
        /// </summary>
        /// <param name="value">True if statistics are on, false if statistics are off.</param>
        /// <returns>Current allow statistics setting value.</returns>
        bool SetAllowStatistics(bool value);
    }
}
