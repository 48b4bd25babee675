namespace Tobii.Experience.Logging.Abstractions.Statistics
{
    /// <summary>
    /// Both ways of recording: on every call and once per session.
    /// </summary>
    public interface IRecordAnyStatistics : IRecordStatistics, IRecordSessionStatistics
    {
    }
}
