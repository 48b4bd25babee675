/*
 * Holds one camera frame: its byte buffer and the image width and height.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.VirtualCamera
{
    public class VirtualCameraData
    {
        public UnmanagedByteArray Data { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
    }
}
