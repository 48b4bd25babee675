/*
 * User presence stream settings that carry an update frequency on top of the shared stream-type
 * property.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.StreamSettings
{
    internal class UserPresenceSettings : StreamSettingsBase
    {
        public double UpdateFrequency { get; set; }
    }
}
