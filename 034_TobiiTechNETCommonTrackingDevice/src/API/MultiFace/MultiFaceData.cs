/*
 * Describes a multi-face sample: a validity flag, a face count and an array of per-face position,
 * size, distance and attention values. The count and the array are separate fields.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API.MultiFace
{
    public class MultiFaceData
    {
        public Validity Validity;

        public int NumberOfFaces;

        public FaceData[] Faces;
    }

    public enum FaceAttention
    {
        TurnedToScreen,
        TurnedAway,
        Unknown
    }

    public struct FaceData
    {
        public float X;
        public float Y;
        public float Distance;
        public float Width;
        public float Height;
        public FaceAttention Attention;
    }
}
