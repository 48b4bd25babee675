namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling
{
    /// <summary>
    /// This class represents the head pose settings.
    /// </summary>
    internal class HeadPoseSettings : StreamSettingsBase
    {
        /// <summary>
        /// Gets how often the data is updated in Hz.
        /// </summary>
        private double UpdateFrequency { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="HeadPoseSettings"/>.
        /// </summary>
        public HeadPoseSettings()
        {
        }
    }
}
