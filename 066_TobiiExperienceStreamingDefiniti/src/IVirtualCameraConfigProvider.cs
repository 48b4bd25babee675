/*
 * Declares a read-only contract that supplies one VirtualCameraConfig through its Value property.
 */
namespace Tobii.Experience.Streaming.Definitions
{
    public interface IVirtualCameraConfigProvider
    {
        VirtualCameraConfig Value { get; }
    }
}
