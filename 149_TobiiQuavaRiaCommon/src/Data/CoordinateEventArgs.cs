/*
 * Event data carrying one timestamped point, set at construction and read-only afterwards, as
 * raised by coordinate and fixation-start events.
 */
using System;

namespace Tobii.QuavaRia.Common.Data
{
    public sealed class CoordinateEventArgs : EventArgs
    {
        public CoordinateEventArgs(TimestampedPoint coordinateItem)
        {
            CoordinateItem = coordinateItem;
        }

        public TimestampedPoint CoordinateItem
        {
            get; private set;
        }
    }
}
