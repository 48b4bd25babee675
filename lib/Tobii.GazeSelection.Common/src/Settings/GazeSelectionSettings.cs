namespace Tobii.GazeSelection.Common.Settings
{
    using System.Windows.Input;

    /// <summary>
    /// The settings of gaze selection with their defaults. Times are in milliseconds unless the
    /// name says otherwise; many are copied from the EyeAssist settings when EyeAssist is the source.
    /// </summary>
    public static class GazeSelectionSettings
    {
        // Taskbar
        public static readonly Setting<TaskbarDockSide> TaskbarDockSide = new Setting<TaskbarDockSide>("TaskbarDockSide", Settings.TaskbarDockSide.Right);
        public static readonly Setting<int> TaskbarWidth = new Setting<int>("TaskbarWidth", 75);
        public static readonly Setting<int> TaskEnterLeaveTimeout = new Setting<int>("TaskEnterLeaveTimeout", 100);
        public static readonly Setting<int> MillisecondsToDisableTaskbarOnClick = new Setting<int>("MillisecondsToDisableTaskbarOnClick", 500);
        public static readonly Setting<string> TaskVisibility = new Setting<string>("TaskVisibility", string.Empty);
        public static readonly Setting<bool> GazeAutoHideTaskbar = new Setting<bool>("GazeAutoHideTaskbar", false);
        public static readonly Setting<bool> SwitchAutoHideTaskbar = new Setting<bool>("SwitchAutoHideTaskbar", false);
        public static readonly Setting<bool> ShowTrackStatusInTaskbar = new Setting<bool>("ShowTrackStatusInTaskbar", true);
        public static readonly Setting<bool> ForceHideTaskbar = new Setting<bool>("ForceHideTaskbar", false);
        public static readonly Setting<Key> TaskbarForceHideHotkey = new Setting<Key>("TaskbarForceHideHotkey", Key.F12);
        public static readonly Setting<bool> EnableCalibrationKeyboardShortcut = new Setting<bool>("EnableCalibrationKeyboardShortcut", false);
        public static readonly Setting<bool> EnableDockSideSwitchingShortcut = new Setting<bool>("EnableDockSideSwitchingShortcut", false);
        public static readonly Setting<bool> EnableVisibilityShortcut = new Setting<bool>("EnableVisibilityShortcut", false);
        public static readonly Setting<bool> MaximizeExpandableTasks = new Setting<bool>("MaximizeExpandableTasks", false);

        // Interaction
        public static readonly Setting<ActivationMethod> ActivationMethod = new Setting<ActivationMethod>("ActivationMethod", Settings.ActivationMethod.Dwell);
        public static readonly Setting<int> InteractionDwellTime = new Setting<int>("InteractionDwellTime", 1000);
        public static readonly Setting<string> KeyboardSwitchTriggerKey = new Setting<string>("KeyboardSwitchTriggerKey", "Space");
        public static readonly Setting<bool> IsGlobalPause = new Setting<bool>("IsGlobalPause", false);
        public static readonly Setting<bool> UseMouseTracking = new Setting<bool>("UseMouseTracking", false);
        public static readonly Setting<int> CoordinateStarvationTriggerTimeout = new Setting<int>("CoordinateStarvationTriggerTimeout", 500);
        public static readonly Setting<int> PresenceDetectionTimeoutInSeconds = new Setting<int>("PresenceDetectionTimeoutInSeconds", 5);
        public static readonly Setting<int> GlobalMouseClickDelayMouseUp = new Setting<int>("GlobalMouseClickDelayMouseUp", 0);
        public static readonly Setting<bool> SecondarySelectionEnabled = new Setting<bool>("SecondarySelectionEnabled", true);
        public static readonly Setting<bool> TertiarySelectionEnabled = new Setting<bool>("TertiarySelectionEnabled", true);

        // Zoom
        public static readonly Setting<bool> BypassZoom = new Setting<bool>("BypassZoom", false);
        public static readonly Setting<double> StandardScalingVelocity = new Setting<double>("StandardScalingVelocity", 1.0);
        public static readonly Setting<int> StandardZoomDurationInMilliseconds = new Setting<int>("StandardZoomDurationInMilliseconds", 1000);
        public static readonly Setting<double> HighPrecisionScalingVelocity = new Setting<double>("HighPrecisionScalingVelocity", 1.0);
        public static readonly Setting<int> HighPrecisionZoomDurationInMilliseconds = new Setting<int>("HighPrecisionZoomDurationInMilliseconds", 1000);

        // Gaze keyboard
        public static readonly Setting<KeyboardDockSide> KeyboardDockside = new Setting<KeyboardDockSide>("KeyboardDockside", KeyboardDockSide.None);
        public static readonly Setting<bool> CloseKeyboardOnEnterClick = new Setting<bool>("CloseKeyboardOnEnterClick", false);
        public static readonly Setting<KeyboardSize> KeyboardSize = new Setting<KeyboardSize>("KeyboardSize", Settings.KeyboardSize.Large);
        public static readonly Setting<bool> KeyboardSound = new Setting<bool>("KeyboardSound", true);
        public static readonly Setting<bool> UseWordPrediction = new Setting<bool>("UseWordPrediction", false);
        public static readonly Setting<int> KeyboardFirstActivationTimeout = new Setting<int>("KeyboardFirstActivationTimeout", 825);
        public static readonly Setting<int> KeyboardSecondActivationTimeout = new Setting<int>("KeyboardSecondActivationTimeout", 955);
        public static readonly Setting<string> KeyboardLanguageFilePath = new Setting<string>("KeyboardLanguageFilePath", string.Empty);

        // Controller window position on the desktop (device independent units); NaN until saved
        public static readonly Setting<double> ControllerWindowLeft = new Setting<double>("ControllerWindowLeft", double.NaN);
        public static readonly Setting<double> ControllerWindowTop = new Setting<double>("ControllerWindowTop", double.NaN);

        public static readonly Setting<bool> GatherStatisticsEnabled = new Setting<bool>("GatherStatisticsEnabled", false);
    }
}
