namespace Tobii.EyeX.Config
{
    /// <summary>
    /// Order matters when values are converted from native status codes.
    /// </summary>
    public enum ConfigurationStatus
    {
        UnspecifiedError,
        InvalidMonitorConfiguration,
        TrackedMonitorNotAvailableForBuiltInTracker,
        IncompleteMonitorConfiguration,
        IncompleteUserProfile,
        NoCalibration,
        ConfigurationValid,
    }
}
