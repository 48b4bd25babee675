namespace Tobii.GazeViewer.Common.Time
{
    using System;

    /// <summary>
    /// Conversions between time spans and TimeProvider microseconds.
    /// </summary>
    public static class TimeProviderExtensions
    {
        private const long TicksPerMicrosecond = TimeSpan.TicksPerMillisecond / 1000;

        public static long ToMicrosecondTime(this TimeSpan timeSpan)
        {
            return timeSpan.Ticks / TicksPerMicrosecond;
        }

        public static TimeSpan FromMicrosecondTime(long microseconds)
        {
            return new TimeSpan(microseconds * TicksPerMicrosecond);
        }
    }
}
