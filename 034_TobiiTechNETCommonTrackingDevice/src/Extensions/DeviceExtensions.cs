/*
 * Decides whether a device supports a stream or a capability by checking its internal set first
 * and then its public set, so membership in either set counts.
 */
using System.Linq;
using Tobii.Experience.Streaming.DeviceAdapter.Capability;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.Extensions
{
    public static class DeviceExtensions
    {
        public static bool SupportsStream(this IDevice device, StreamType streamType)
        {
            // Because of the short-circuit, the public set is not enumerated when the internal set
            // already contains the value.
            return device.InternalSupportedStreams.Contains(streamType) || device.SupportedStreams.Contains(streamType);
        }

        public static bool SupportsCapability(this IDevice device, CapabilityType capabilityType)
        {
            return device.InternalSupportedCapabilities.Contains(capabilityType) || device.SupportedCapabilities.Contains(capabilityType);
        }
    }
}
