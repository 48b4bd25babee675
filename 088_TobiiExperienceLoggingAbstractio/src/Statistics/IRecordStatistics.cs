namespace Tobii.Experience.Logging.Abstractions.Statistics
{
    /// <summary>
    /// Records on every call, with no per-session deduplication. Arguments become text via
    /// ToString, so that text must hold no PII.
    /// </summary>
    public interface IRecordStatistics
    {
        /// <summary>
        /// Record a statistic . Do not use PII in the arguments
        /// </summary>
        /// <param name="key">They key of the statistic</param>
        /// <param name="arguments">The value/values of the statistic, either primitive types or custom classes that have a ToString method.</param>
        void Record(string key, params object[] arguments);
    }
}
