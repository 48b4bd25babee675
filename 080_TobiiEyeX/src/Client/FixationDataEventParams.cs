/*
 * One fixation sample: the mode and event type that produced it, a timestamp, and X and Y
 * coordinates.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    public struct FixationDataEventParams
    {
        public FixationDataMode FixationDataMode;
        public FixationDataEventType EventType;
        public double Timestamp;
        public double X;
        public double Y;
    }
}
