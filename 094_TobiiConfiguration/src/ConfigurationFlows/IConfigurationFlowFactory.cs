/*
 * Creates the concrete flows; ResolveConfigurationFlow uses it to build the display setup, new
 * profile and recalibration flows it chains.
 */
using Tobii.Configuration.Common.Calibration;

namespace Tobii.Configuration.ConfigurationFlows
{
    public interface IConfigurationFlowFactory
    {
        IConfigurationFlow CreateSetupDisplayConfigurationFlow();

        IConfigurationFlow CreateCalibrationFlow(CalibrationType calibrationType);

        IConfigurationFlow CreateNewProfileFlow();

        IConfigurationFlow CreateResolveConfigurationFlow();

        IConfigurationFlow CreateEyePositionFlow();
    }
}
