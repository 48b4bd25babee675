namespace Tobii.Experience.Logging.Abstractions.Statistics
{
    /// <summary>
    /// Deduplication uses the key together with the arguments, so the same key with different
    /// arguments is still recorded.
    /// </summary>
    public interface IRecordSessionStatistics
    {
        /// <summary>
        /// Record a statistic once-per-session. Identical input with argument will not be recorded again until the next session.
        /// </summary>
        /// <param name="key">The key of the statistic</param>
        /// <param name="arguments">the value/values of the statistic, either primitive types or custom classes that have a ToString method</param>
        void RecordOncePerSession(string key, params object[] arguments);
    }
}
