namespace Tobii.Configuration.Contract
{
    public enum FlowType
    {
        /// <summary>
        /// CreateNewProfile is zero, so it is the default value of FlowType.
        /// </summary>
        CreateNewProfile = 0,
        Calibrate,
        SetupDisplay,
        ResolveConfiguration,
        EyePosition,
        GuestCalibration,
        QuickCalibration,
        // Calibrations of the configuration program that no start-up switch selects.
        ImprovedCalibration,
        RefineCalibration,

        // Other names the configuration program uses for the flows above.
        Calibration = Calibrate,
        DisplaySettings = SetupDisplay,
        NewProfile = CreateNewProfile,
        EyePositioning = EyePosition,
        Resolve = ResolveConfiguration
    }
}
