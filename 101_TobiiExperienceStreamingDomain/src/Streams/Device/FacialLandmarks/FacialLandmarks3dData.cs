using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks
{
    /// <summary>
    /// One sample of 3D facial landmarks: the face's origin and rotation, every landmark, and
    /// which slice of the landmarks each facial feature takes.
    /// </summary>
    public class FacialLandmarks3dData
    {
        public Timestamp Timestamp { get; set; }
        public Position OriginPosition { get; set; }
        public Position CoordinateSystemRotation { get; set; }
        public FacialLandmarkData[] FacialLandmarks { get; set; }
        public FacialLandmarksGroupData RightEye { get; set; }
        public FacialLandmarksGroupData LeftEye { get; set; }
        public FacialLandmarksGroupData RightEyebrow { get; set; }
        public FacialLandmarksGroupData LeftEyebrow { get; set; }
        public FacialLandmarksGroupData Mouth { get; set; }
        public FacialLandmarksGroupData Jaw { get; set; }
    }

    /// <summary>
    /// One landmark, its position normalised to the face.
    /// </summary>
    public struct FacialLandmarkData
    {
        public Validity Validity;
        public Position PositionNormalised;
    }

    /// <summary>
    /// The landmarks of one facial feature: Length entries from StartIndex.
    /// </summary>
    public struct FacialLandmarksGroupData
    {
        public Validity Validity;
        public int StartIndex;
        public int Length;
    }

    /// <summary>
    /// Head position and rotation in the form the avatar takes as its face pose.
    /// </summary>
    public class FacialLandmarksData
    {
        public Validity Validity { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Rotation { get; set; }
    }
}
