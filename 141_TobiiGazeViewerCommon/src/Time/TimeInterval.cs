namespace Tobii.GazeViewer.Common.Time
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A span of time between two timestamps in microseconds (TimeProvider time), both ends
    /// included. Two intervals are equal when their ends are.
    /// </summary>
    public class TimeInterval
    {
        public TimeInterval(long start, long end)
        {
            Start = start;
            End = end;
        }

        public TimeInterval(TimeInterval interval)
            : this(interval.Start, interval.End)
        {
        }

        public long Start { get; private set; }

        public long End { get; private set; }

        public long Length
        {
            get { return End - Start; }
        }

        public bool Contains(long timestamp)
        {
            return timestamp >= Start && timestamp <= End;
        }

        public TimeSpan ToTimeSpan()
        {
            return TimeProviderExtensions.FromMicrosecondTime(Length);
        }

        public override bool Equals(object obj)
        {
            var other = obj as TimeInterval;
            return other != null && other.Start == Start && other.End == End;
        }

        public override int GetHashCode()
        {
            return Start.GetHashCode() ^ (End.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", Start, End);
        }
    }
}
