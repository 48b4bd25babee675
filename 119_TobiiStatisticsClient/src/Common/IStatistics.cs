using System;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Common
{
    /// <summary>
    /// Interface for statistics recordings
    /// </summary>
    public interface IStatistics : IDisposable
    {
        /// <summary>
        /// Write an entry to the statistics service
        /// </summary>
        /// <param name="entry">Entry to write</param>
        void Record(Entry entry);

        /// <summary>
        /// What statistics level are we recording on?
        /// </summary>
        Level RecordingLevel { get; }

        /// <summary>
        /// The timer the statistics uses to record data with.
        /// </summary>
        ITimer Timer { get; }
    }
}
