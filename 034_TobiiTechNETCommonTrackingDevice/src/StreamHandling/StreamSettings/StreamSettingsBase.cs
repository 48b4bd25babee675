using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.StreamSettings
{
    /// <summary>
    /// Base type all stream settings should derive from
    /// </summary>
    public abstract class StreamSettingsBase : IStreamSettings
    {
        /// <summary>
        /// <see cref="StreamType"/> of settings
        /// </summary>
        public StreamType StreamType { get; }
    }
}
