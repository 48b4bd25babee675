namespace Tobii.GazeSelection.Common
{
    using System;

    /// <summary>
    /// The current time, behind an interface so that time-dependent rules can be driven by a clock
    /// of the caller's.
    /// </summary>
    public interface IDateTimeProvider
    {
        DateTime CurrentTime { get; }
    }

    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime CurrentTime
        {
            get { return DateTime.UtcNow; }
        }
    }
}
