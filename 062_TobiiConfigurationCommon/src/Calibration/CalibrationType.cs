namespace Tobii.Configuration.Common.Calibration
{
    /// <summary>
    /// The kind of calibration session being run.
    /// </summary>
    public enum CalibrationType
    {
        Recalibration,
        NewProfile,
        GuestCalibration,
        QuickCalibration,
        StandaloneCalibration,

        // Names the configuration program (094) uses for the kinds above: its calibration flows
        // recalibrate the current profile, the new profile flow calibrates a new one, and the
        // guest and quick (retail) calibrations calibrate the guest profile.
        Original = Recalibration,
        UsingATrackbox = Recalibration,
        Refine = Recalibration,
        Recalibrate = Recalibration,
        RecalibrateProfile = Recalibration,
        NewUserProfile = NewProfile,
        CreateNewProfile = NewProfile,
        NewUserGuestProfile = GuestCalibration,
        RecalibrateGuestProfile = QuickCalibration
    }
}
