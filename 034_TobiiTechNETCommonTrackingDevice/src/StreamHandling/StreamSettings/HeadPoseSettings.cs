/*
 * Head pose stream settings that carry an update frequency on top of the shared stream-type
 * property.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.StreamSettings
{
    internal class HeadPoseSettings : StreamSettingsBase
    {
        public double UpdateFrequency { get; set; }
    }
}
