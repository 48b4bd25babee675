/*
 * Immutable multiple-face sample holding the reported face count, an array of face positions and
 * two timestamps.
 */
namespace Tobii.Interaction
{
    public class MultipleFacesData
    {
        #region Properties
        public double Timestamp { get; }
        public double EngineTimestamp { get; }
        public uint FaceCount { get; }
        public Vector3[] DetectedFacePositions { get; }
        #endregion

        #region Field
        #endregion

        #region Constructors
        public MultipleFacesData(uint faceCount, Vector3[] detectedFacePositions, double timestamp, double engineTimestamp)
        {
            FaceCount = faceCount;
            DetectedFacePositions = detectedFacePositions;
            Timestamp = timestamp;
            EngineTimestamp = engineTimestamp;
        }
        #endregion
    }
}
