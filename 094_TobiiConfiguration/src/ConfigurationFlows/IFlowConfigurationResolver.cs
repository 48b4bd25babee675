using Tobii.Configuration.Common.Calibration;

namespace Tobii.Configuration.ConfigurationFlows
{
    /// <summary>
    /// Reads what each configuration flow needs to start; every method returns null when the
    /// device state does not give it.
    /// </summary>
    public interface IFlowConfigurationResolver
    {
        ResolveFlowConfiguration GetResolveFlowConfiguration();

        CalibrationConfiguration GetCalibrationConfiguration(CalibrationType calibrationType);

        EyePositioningFlowConfiguration GetEyePositioningConfiguration();

        SetupDisplayFlowConfiguration GetDisplaySetupConfiguration();
    }
}
