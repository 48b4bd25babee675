namespace Tobii.GazeViewer.Common.Time
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The application's clock: microseconds elapsed since it was first used. Gaze samples,
    /// screenshots and recordings are all stamped with it.
    /// </summary>
    public class TimeProvider
    {
        private static readonly Lazy<TimeProvider> LazyInstance = new Lazy<TimeProvider>(() => new TimeProvider());

        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public static TimeProvider Instance
        {
            get { return LazyInstance.Value; }
        }

        public long ElapsedMicroseconds
        {
            get { return _stopwatch.ElapsedTicks * 1000000 / Stopwatch.Frequency; }
        }
    }
}
