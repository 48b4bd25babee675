using System.Linq;

namespace Tobii.Tech.NETCommon.TrackingDevice
{
    /// <summary>
    /// This class represents a device extensions.
    /// </summary>
    public static class DeviceExtensions
    {
        /// <summary>
        /// Checks if the device supports the given stream type.
        /// </summary>
        /// <param name="device">the device instance</param>
        /// <param name="streamType">the stream type</param>
        /// <returns>true if the device supports the stream type; false otherwise.</returns>
        public static bool SupportsStream(this API.IDevice device, API.StreamType streamType)
        {
            // Either list is enough; internal streams are checked first, so a stream listed in
            // both still counts once and the result is the same.
            return device.InternalSupportedStreams.Contains(streamType) ||
                   device.SupportedStreams.Contains(streamType);
        }

        /// <summary>
        /// Checks if the device supports the given capability.
        /// </summary>
        /// <param name="device">the device instance</param>
        /// <param name="capabilityType">the capability type</param>
        /// <returns>true if the device supports the capability; false otherwise.</returns>
        public static bool SupportsCapability(this API.IDevice device, API.CapabilityType capabilityType)
        {
            // Either list is enough; a capability in the internal list is supported even if the
            // public list omits it.
            return device.InternalSupportedCapabilities.Contains(capabilityType) ||
                   device.SupportedCapabilities.Contains(capabilityType);
        }
    }
}
