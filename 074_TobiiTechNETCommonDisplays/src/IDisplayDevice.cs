/*
 * Read-only description of one physical display device: its identifiers, hardware id,
 * removability, WMI brightness support, native resolution and a size hint.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.Displays
{
    public interface IDisplayDevice
    {
        string AdapterDeviceName { get; }

        string DeviceInstanceId { get; }

        string DeviceInstancePath { get; }

        bool SupportsWmiBrightness { get; }

        bool IsRemovable { get; }

        string HardwareId { get; }

        Size NativeResolution { get; }

        Size SizeHint { get; }
    }
}
