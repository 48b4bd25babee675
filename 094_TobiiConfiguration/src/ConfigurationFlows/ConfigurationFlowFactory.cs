using Autofac;
using Tobii.Configuration.Common.Calibration;

namespace Tobii.Configuration.ConfigurationFlows
{
    /// <summary>
    /// Creates configuration flows
    /// </summary>
    public class ConfigurationFlowFactory : IConfigurationFlowFactory
    {
        private IContainer _container;

        public ConfigurationFlowFactory(IContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Sets up display configuration
        /// </summary>
        /// <returns>SetupDisplaysFlow</returns>
        public IConfigurationFlow CreateSetupDisplayConfigurationFlow()
        {
            // Each flow is resolved from the container, so its lifetime and shared view models
            // follow the container registrations.
            return _container.Resolve<SetupDisplayFlow>();
        }

        /// <summary>
        /// Creates a new calibration flow (with new UI)
        /// </summary>
        /// <returns>CreateNewProfileFlow</returns>
        public IConfigurationFlow CreateNewProfileFlow()
        {
            return _container.Resolve<CreateNewProfileFlow>();
        }

        /// <summary>
        /// Creates an eye positioning flow implementation
        /// </summary>
        /// <returns>EyePositioningFlow</returns>
        public IConfigurationFlow CreateEyePositionFlow()
        {
            return _container.Resolve<EyePositioningFlow>();
        }

        /// <summary>
        /// Creates a calibration flow implementation
        /// </summary>
        /// <param name="calibrationType">The type of calibration to do</param>
        /// <returns>CalibrationFlow</returns>
        public IConfigurationFlow CreateCalibrationFlow(CalibrationType calibrationType)
        {
            var calibrationFlow = _container.Resolve<CalibrationFlow>();
            // The type is set after resolving because the flow takes it as a property, not a
            // constructor argument.
            calibrationFlow.CalibrationType = calibrationType;

            return calibrationFlow;
        }

        /// <summary>
        /// Creates a ResolveConfigurationFlow flow implementation
        /// </summary>
        /// <returns>ResolveConfigurationFlow</returns>
        public IConfigurationFlow CreateResolveConfigurationFlow()
        {
            return _container.Resolve<ResolveConfigurationFlow>();
        }
    }
}
