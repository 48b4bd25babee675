/*
 * Mutable camera frame; Width, Height, Stride and BitPerPixel describe the layout of Data, and
 * nothing here checks them against its length.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage
{
    public class CameraData : ICameraData
    {
        public Timestamp Timestamp { get; set; }
        public int BitPerPixel { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Stride { get; set; }
        public byte[] Data { get; set; }
    }
}
