namespace Tobii.EyeX.ConfigLauncher
{
    /// <summary>
    /// Numbering differs from ConfigurationRequestResult, so values are converted by name, never
    /// cast.
    /// </summary>
    public enum ConfigApplicationExitCode
    {
        Success = 0,
        LaunchError = 1 ,
        AlreadyRunning = 2,
        ArgumentError = 3,
        ConfigurationError = 4,
        Aborted = 5
    }

    /// <summary>
    /// EyeXSettings and Diagnostics have no flow type and cannot be launched.
    /// </summary>
    public enum ConfigApplicationId
    {
        EyeXSettings = 1,
        Calibrate = 2,
        GuestCalibration = 3,
        CreateNewProfile = 4,
        SetupDisplay = 5,
        EyePosition = 6,
        ResolveConfiguration = 7,
        Diagnostics = 8,
        QuickCalibration = 9
    }
}
