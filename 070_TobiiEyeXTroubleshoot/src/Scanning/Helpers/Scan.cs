namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers
{
    public enum ProgressInfoType
    {
        /// <summary>
        /// Result message
        /// </summary>
        Message,

        /// <summary>
        /// Error
        /// </summary>
        Error,

        /// <summary>
        /// Warning
        /// </summary>
        Warning,

        /// <summary>
        /// Started
        /// </summary>
        Start,

        /// <summary>
        /// Done
        /// </summary>
        Done
    }

    /// <summary>
    /// Member names are part of the resource keys built in ScanningStepsExtensions, e.g.
    /// "ScanningSteps_Status_ValidateProfile". Renaming a member therefore needs matching renamed
    /// resources.
    /// </summary>
    public enum ScanningSteps
    {
        None,
        FindTrackers,
        BuildUsbDeviceTree,
        StatusServiceAndApplications,
        CollectLogs,
        ListTrackers,
        ConnectToTrackers,
        ValidateStreamEngineGazeData,
        ValidateDisplayArea,
        ValidateScreenBoundsAndDisplaySize,
        ValidateInteractionEngineGazeData,
        ConnectToInteractionEngine,
        CheckDeviceStatus,
        ValidateProfile,
        PerformMonitorAnalysis,

        /// <summary>
        /// Hawk monitors are used instead of internal monitors in some cases, like headmounted eye tracking
        /// </summary>
        PerformHawkMonitorAnalysis
    }
}
