/*
 * Stands in for a statistics client: Record discards its entries, Close and Dispose do nothing,
 * and the paired manager reports the fixed user ID "Dummy", zero elapsed time and a recording
 * level left at its default.
 */
using System;

using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Utils.Timer;

namespace Tobii.EyeX.Common.Statistics
{
    [CLSCompliant(false)]
    public class FakeStatistics : IStatistics, IDisposable
    {
        public FakeStatistics() 
        {
            Manager = new FakeStatisticsManager();
        }

        public FakeStatisticsManager Manager { get; private set; }

        /// <summary>
        /// Read through Manager on each access; nothing here assigns that level, so it stays at the
        /// default value of Level.
        /// </summary>
        public Level RecordingLevel => Manager.CurrentRecordingLevel;

        public ITimer Timer { get; } = new GenericTimer();

        public void Dispose() { } 
        public void Record(Entry entry) { } 
        public void Close() { } 
    }

    [CLSCompliant(false)]
    public class FakeStatisticsManager
    {
        public Level CurrentRecordingLevel { get; private set; }
        public string UserID() { return "Dummy"; }
        public void Submit() { }
        public long Elapsed() { return 0L; }
    }
}
