/*
 * Immutable sample of one low-frequency head reading: a flag for whether a position was present,
 * the position vector, the timestamp from the event params and the behavior event timestamp.
 */
namespace Tobii.Interaction
{

    public class LowFreqHeadPositionData
    {
        #region Properties
        public double Timestamp { get; }
        public double EngineTimestamp { get; }
        public bool HasHeadPosition { get; }
        public Vector3 HeadPosition { get; }
        #endregion

        #region Field
        #endregion

        #region Constructors
        public LowFreqHeadPositionData(bool hasHeadPosition, Vector3 headPosition, double timestamp, double engineTimestamp)
        {
            HasHeadPosition = hasHeadPosition;
            HeadPosition = headPosition;
            Timestamp = timestamp;
            EngineTimestamp = engineTimestamp;
        }
        #endregion
    }
}
