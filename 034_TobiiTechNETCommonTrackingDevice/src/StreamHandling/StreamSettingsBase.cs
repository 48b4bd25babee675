using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling
{
    /// <summary>
    /// This class represents the base settings of stream.
    /// </summary>
    public abstract class StreamSettingsBase : API.IStreamSettings
    {
        /// <summary>
        /// Has no setter and the constructor never assigns it, so it stays at the enum's default
        /// value.
        /// </summary>
        public StreamType StreamType { get; }

        protected StreamSettingsBase()
        { }
    }
}
