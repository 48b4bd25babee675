/*
 * Immutable head-pose sample. It holds a position, a rotation, flags saying whether the position
 * and each rotation axis are present, and two timestamps. HeadPoseHasRotation is a small value
 * type holding the three per-axis flags.
 */
namespace Tobii.Interaction
{
    public class HeadPoseData
    {
        public HeadPoseData(bool hasHeadPosition, Vector3 headPosition, HeadPoseHasRotation hasRotation, Vector3 headRotation, double timestamp, double engineTimestamp)
        {
            HasHeadPosition = hasHeadPosition;
            HeadPosition = headPosition;
            HasRotation = hasRotation;
            HeadRotation = headRotation;
            Timestamp = timestamp;
            EngineTimestamp = engineTimestamp;
        }

        /// <summary>
        /// Builds a separate HeadPoseData from the same property values. Because every property is
        /// get-only, the copy and the original keep the same values.
        /// </summary>
        public HeadPoseData Clone()
        {
            return new HeadPoseData(HasHeadPosition, HeadPosition, HasRotation, HeadRotation, Timestamp, EngineTimestamp);
        }

        public double Timestamp { get; }
        public double EngineTimestamp { get; }
        public bool HasHeadPosition { get; }
        public Vector3 HeadPosition { get; }
        public HeadPoseHasRotation HasRotation { get; }
        public Vector3 HeadRotation { get; }
    }

    /// <summary>
    /// A default instance reports all three axis flags as false.
    /// </summary>
    public struct HeadPoseHasRotation
    {
        public HeadPoseHasRotation(bool hasRotationX, bool hasRotationY, bool hasRotationZ)
        {
            HasRotationX = hasRotationX;
            HasRotationY = hasRotationY;
            HasRotationZ = hasRotationZ;
        }

        public bool HasRotationX { get; }
        public bool HasRotationY { get; }
        public bool HasRotationZ { get; }
    }
}
