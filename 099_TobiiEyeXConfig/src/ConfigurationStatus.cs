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

        // Further states of a tracker's, screen plane's or host's configuration, kept after the ones above.
        Corrupted,
        InvalidUser,
        NotAvailable,
        DisplayAreaReadFailedInvalidHardware,
        DisplayAreaReadFailedScreenPlaneInformationMissing,
        TrackerScreenPairingMissing,
        MatchingTrackerModelNotFound,
        ScreenNotFound,
        NoMonitorConfiguredForTracker,
        TrackerConfiguredMonitorNotFound,
        HeadMounted,
        OtherUserInProgress,
        Pending,
        Uninitialized,

        // Other names the engine's code uses for the states above.
        Ok = ConfigurationValid,
        Valid = ConfigurationValid,
        Successful = ConfigurationValid,
        Completed = ConfigurationValid,
        ConfigurationSucceeded = ConfigurationValid,
        InvalidMonitor = InvalidMonitorConfiguration,
        InvalidMonitorSetup = InvalidMonitorConfiguration,
        InvalidSetup = InvalidMonitorConfiguration,
        IncompleteMonitorSetup = IncompleteMonitorConfiguration,
        ConfigurationIncomplete = IncompleteMonitorConfiguration,
        ConfiguringMonitor = IncompleteMonitorConfiguration,
        UserProfileNotSet = IncompleteUserProfile,
        CalibrationNotDone = NoCalibration,
        CalibrationRequired = NoCalibration,
        MonitorNotAvailable = TrackedMonitorNotAvailableForBuiltInTracker,
        Unknown = UnspecifiedError,
        Undefined = UnspecifiedError,

        // Names the configuration program (094) uses for the states above: a tracker without a
        // known display id needs the display setup, one without calibration a calibration.
        Unspecified = UnspecifiedError,
        MonitorIdError = InvalidMonitorConfiguration,
        NotHaveAnyProfile = NoCalibration,
        Profile = IncompleteUserProfile,
        UnsupportedByTrackingDevice = NotAvailable,
        MonitorSwitchInProgress = Pending,
        HeadProfileError = HeadMounted,
        ConfigError = Corrupted,
        // Names the engine's core (036) uses: a configuration at rest (the mouse emulator's), and
        // the two monitor-configuration faults it reports.
        Idle = ConfigurationValid,
        ConfigurationInvalid = InvalidMonitorConfiguration,
        DataMissing = IncompleteMonitorConfiguration,
    }
}
