using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Common
{
    /// <summary>
    /// Usage statistics API interface.
    /// </summary>
    public interface IStatistics
    {
        /// <summary>
        /// Record statistics.
        /// </summary>
        /// <param name="entry">Session entry to be processed</param>
        void Record(Entry entry);

        /// <summary>
        /// Access to the statistic objects timer instance.
        /// </summary>
        /// <returns>configured Timer</returns>
        ITimer Timer { get; }

        /// <summary>
        /// Current recording level.
        /// Recordings with a lower level than this will be ignored.
        /// </summary>
        Level RecordingLevel { get; }

        /// <summary>
        /// User information given from the constructor argument 
        /// </summary>
        /// <returns></returns>
        IUserInformation UserInformation { get; }
    }
}
