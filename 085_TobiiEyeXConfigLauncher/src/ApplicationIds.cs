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
        Aborted = 5,

        // The older names the plug-in launcher (013) uses.
        Canceled = Aborted,
        Failure = ConfigurationError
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
        QuickCalibration = 9,

        // The ids the resolver, the eye-tracking layer and the interaction engine use besides those above.
        Recalibrate = 10,
        EyeCapture = 11,
        FirmwareUpgrade = 12,
        TestEyeTracking = 13,
        CalibrateAndValidate = 14,
        CalibrateAndValidateRemotely = 15,
        CheckConfig = 16,
        IntegrationTest = 17,
        PlayAnimation = 18,
        Eye_Tracking_Settings = 19,
        Profile_Manager_Settings = 20,
        Home = 21,
        Dot_Writer = 22,
        Legacy = 23,
        GazeSampleApp = 24,
        PlatformEyeAwareness = 25,
        GameAwareness = 26,
        LightingCondition = 27,
        EyeTrackingDeviceStatus = 28,
        EyeTracking = 29,
        EyeTrackingOverlay = 30,
        Gaze = 31,
        Snap = 32,
        UserPresenceConfiguration = 33,

        // Other names used for the ids above.
        Calibration = Calibrate,
        DisplaySetup = SetupDisplay,
        Resolve = ResolveConfiguration,
        RetailCalibration = QuickCalibration,

        // The older names the plug-in launcher and its state provider (013) use.
        CalibrateEyeXIdent = CreateNewProfile,
        CalibrateEyeX = Calibrate,
        CalibrateEyeXGuest = GuestCalibration,
        SetupEyeXDisplay = SetupDisplay,
        TrackingStatus = EyePosition,
        ResolveProfile = ResolveConfiguration,
        ConfigurationEyeCapture = EyeCapture,
        ConfigurationPage = EyeXSettings,
        CalibrateEyeXRetail = QuickCalibration
    }
}
