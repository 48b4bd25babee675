/*
 * Mutable 3D point with public float fields; its default value is the origin.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.FacialLandmarks
{
    public struct Position
    {
        public float X;
        public float Y;
        public float Z;
    }
}
