namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling
{
    /// <summary>
    /// This class represents user presence settings.
    /// </summary>
    internal class UserPresenceSettings : StreamSettingsBase
    {
        /// <summary>
        /// Gets how often the data is updated in Hz.
        /// </summary>
        private double UpdateFrequency { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="UserPresenceSettings"/>.
        /// </summary>
        public UserPresenceSettings()
        {
        }
    }
}
