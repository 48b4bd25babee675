/*
 * Holds advanced gaze samples. EyeGazeData stores one eye's gaze point and eye position, each both
 * in normalized form and in millimetres from the screen centre. AdvancedGazeData pairs a left and
 * a right EyeGazeData with two EyeGazeConfiguration values, one for detected eyes and one for
 * tracked eyes, and a Timestamp. Every property has a private setter and is set only in its
 * class's constructor, so callers cannot change a value after it is built.
 */
using Tobii.Experience.Streaming.Domain;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.AdvancedGaze
{
    public enum EyeGazeConfiguration
    {
        Both,
        Left,
        Right,
        /// <summary>
        /// None comes last, so its implicit value is 3, after Both, Left and Right.
        /// </summary>
        None
    }

    public class EyeGazeData
    {
        public Vector2 GazePointOnDisplayNormalized { get; private set; }
        public Vector3 GazePointFromScreenCenterMM { get; private set; }
        public Vector3 EyePositionInTrackBoxNormalized { get; private set; }
        public Vector3 EyePositionFromScreenCenterMM { get; private set; }

        public EyeGazeData(Vector2 gazePointOnDisplayNormalized,
            Vector3 gazePointFromScreenCenterMM,
            Vector3 eyePositionInTrackBoxNormalized,
            Vector3 eyePositionFromScreenCenterMM)
        {
            GazePointOnDisplayNormalized = gazePointOnDisplayNormalized;
            GazePointFromScreenCenterMM = gazePointFromScreenCenterMM;
            EyePositionInTrackBoxNormalized = eyePositionInTrackBoxNormalized;
            EyePositionFromScreenCenterMM = eyePositionFromScreenCenterMM;
        }
    }

    public class AdvancedGazeData
    {
        public EyeGazeConfiguration DetectedEyes { get; private set; }
        /// <summary>
        /// Uses the same enum as DetectedEyes, so the two values can be compared directly.
        /// </summary>
        public EyeGazeConfiguration TrackedEyes { get; private set; }
        public EyeGazeData Left { get; private set; }
        public EyeGazeData Right { get; private set; }
        public Timestamp Timestamp { get; private set; }

        /// <summary>
        /// Stores each argument as given, with no null or consistency checks, so Left or Right may
        /// be null and the two configurations may disagree.
        /// </summary>
        public AdvancedGazeData(EyeGazeData left, EyeGazeData right, EyeGazeConfiguration detectedEyes, EyeGazeConfiguration trackedEyes, Timestamp timestamp)
        {
            DetectedEyes = detectedEyes;
            TrackedEyes = trackedEyes;
            Left = left;
            Right = right;
            Timestamp = timestamp;
        }
    }
}
