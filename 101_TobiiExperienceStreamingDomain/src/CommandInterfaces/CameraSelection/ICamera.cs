/*
 * Read-only camera entry; its DevicePath is the key that SelectCamera takes.
 */
namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection
{
    public interface ICamera
    {
        long Timestamp { get; }
        string Name { get; }
        string DevicePath { get;  }
        bool IsSelected { get; }
    }
}
