/*
 * Immutable snapshot of each eye as a raw and a normalized position, with separate flags for
 * whether each eye has position data and whether it is tracked. The two timestamped classes add no
 * members of their own. One wraps an EyePosition in TimestampedData, and the package wraps that
 * timestamped value in TimestampedData again.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    public class EyePosition
    {
        public EyePosition(
            Vector3 leftEyePosition,
            Vector3 rightEyePosition,
            Vector3 leftEyePositionNormalized,
            Vector3 rightEyePositionNormalized,
            bool hasLeftEyeData,
            bool hasRightEyeData,
            bool leftEyeTracked,
            bool rightEyeTracked)
        {
            LeftEyePosition = leftEyePosition;
            RightEyePosition = rightEyePosition;
            LeftEyePositionNormalized = leftEyePositionNormalized;
            RightEyePositionNormalized = rightEyePositionNormalized;
            // The hasLeftEyeData and hasRightEyeData arguments are stored as HasLeftEyePosition
            // and HasRightEyePosition.
            HasLeftEyePosition = hasLeftEyeData;
            HasRightEyePosition = hasRightEyeData;
            LeftEyeTracked = leftEyeTracked;
            RightEyeTracked = rightEyeTracked;
        }

        public Vector3 LeftEyePosition { get; private set; }

        public Vector3 RightEyePosition { get; private set; }

        public Vector3 LeftEyePositionNormalized { get; private set; }

        public Vector3 RightEyePositionNormalized { get; private set; }

        public bool HasLeftEyePosition { get; private set; }

        public bool HasRightEyePosition { get; private set; }

        public bool LeftEyeTracked { get; private set; }

        public bool RightEyeTracked { get; private set; }
    }

    public class TimestampedEyePosition : TimestampedData<EyePosition>
    {
    }

    public class TimestampedEyePositionPackage : TimestampedData<TimestampedEyePosition>
    {
    }
}
