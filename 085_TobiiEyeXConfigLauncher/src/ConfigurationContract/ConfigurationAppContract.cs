/*
 * Exit codes the configuration process returns, and the flows it can run, each chosen by a startup
 * switch.
 */
namespace Tobii.EyeX.ConfigLauncher.ConfigurationContract
{
    public enum ConfigurationResult
    {
        Success = 0,
        ArgumentError = 1,
        Aborted = 2,
        ConfigurationError = 3,
    }

    public enum FlowType
    {
        CreateNewProfile = 0,
        Calibrate = 1,
        SetupDisplay = 2,
        ResolveConfiguration = 3,
        EyePosition = 4,
        GuestCalibration = 5,
        QuickCalibration = 6
    }
}
