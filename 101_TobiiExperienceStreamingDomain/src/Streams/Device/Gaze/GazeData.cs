/*
 * Holds a timestamped gaze sample with one record per eye. Each eye record carries Validity fields
 * beside the vectors and pupil diameter they accompany: gaze origin, eye position in the
 * normalized track box, gaze point in millimetres and on the display, and eyeball center.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.Gaze
{
    public class GazeData
    {
        public Timestamp Timestamp { get; set; }
        public GazeDataEye Left { get; set; }
        public GazeDataEye Right { get; set; }
    }

    public class GazeDataEye
    {
        public Validity GazeOriginValidity;
        public Vector3 GazeOriginFromEyeTrackerMmXyz;
        public Validity EyePositionValidity;
        public Vector3 EyePositionInTrackBoxNormalizedXyz;
        public Validity GazePointValidity;
        public Vector3 GazePointFromEyeTrackerMmXyz;
        public Vector2 GazePointOnDisplayNormalizedXy;
        public Validity EyeballCenterValidity;
        public Vector3 EyeballCenterFromEyeTrackerMmXyz;
        public Validity PupilValidity;
        public float PupilDiameterMm;
    }
}
