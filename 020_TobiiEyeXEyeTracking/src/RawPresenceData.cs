/*
 * Holds one raw presence sample: a presence status and its timestamp, both fixed at construction.
 */
namespace Tobii.EyeX.EyeTracking
{
    public class RawPresenceData
    {
        public PresenceStatus PresenceStatus { get; private set; }
        public double Timestamp { get; private set; }

        public RawPresenceData(PresenceStatus presenceStatus, double timestamp)
        {
            PresenceStatus = presenceStatus;
            Timestamp = timestamp;
        }
    }
}
