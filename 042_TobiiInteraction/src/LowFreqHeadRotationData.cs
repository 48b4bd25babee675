/*
 * Immutable head rotation sample: a presence flag, the rotation vector, and two timestamps, one
 * from the event params and one from the behavior event.
 */
namespace Tobii.Interaction
{

    public class LowFreqHeadRotationData
    {
        #region Properties
        public double Timestamp { get; }
        public double EngineTimestamp { get; }
        public bool HasHeadRotation { get; }
        public Vector3 HeadRotation { get; }
        #endregion

        #region Field
        #endregion

        #region Constructors
        public LowFreqHeadRotationData(bool hasHeadRotation, Vector3 headRotation, double timestamp, double engineTimestamp)
        {
            HasHeadRotation = hasHeadRotation;
            HeadRotation = headRotation;
            Timestamp = timestamp;
            EngineTimestamp = engineTimestamp;
        }
        #endregion
    }
}
