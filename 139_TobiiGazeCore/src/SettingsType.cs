namespace Tobii.Gaze.Core
{
    /// <summary>
    /// The SettingsType enumeration specifies the type of setting that was changed.
    /// </summary>
    public enum SettingsType
    {
        /// <summary>
        /// The settings type is invalid or unknown.
        /// </summary>
        InvalidOrUnknownSettingsType = -1,

        /// <summary>
        /// The eye tracking configuration.
        /// </summary>
        EyeTrackingConfiguration = 0,

        /// <summary>
        /// The OS display settings.
        /// </summary>
        OSDisplaySettings = 1
    }
}
