using System;

namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Null point means the fixation ended without completing.
    /// </summary>
    public sealed class FixationEndEventArgs : EventArgs
    {
        // Set (only) if the fixation was completed.
        public TimestampedPoint CoordinateItem { get; private set; }

        // Determines if the fixation was completed.
        public bool FixationCompleted { get { return CoordinateItem != null; } }

        public FixationEndEventArgs()
        {
        }

        /// <summary>
        /// A null point is rejected so that FixationCompleted is true for every instance built
        /// here.
        /// </summary>
        public FixationEndEventArgs(TimestampedPoint point)
        {
            if (point == null)
            {
                throw new ArgumentNullException("point");
            }

            CoordinateItem = point;
        }
    }
}
