/*
 * Raw camera frame: the pixel bytes plus the width, height, stride and bits per pixel needed to
 * read each row.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage
{
    public interface ICameraData
    {
        Timestamp Timestamp { get; }
        int BitPerPixel { get; }
        int Width { get; }
        int Height { get; }
        int Stride { get; }
        byte[] Data { get; }
    }
}
