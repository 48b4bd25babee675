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
        QuickCalibration
    }
}
