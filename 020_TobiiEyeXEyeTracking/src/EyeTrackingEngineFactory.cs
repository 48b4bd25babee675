/*
 * Builds an eye tracking engine for a chosen tracker component. The constructor stores the state
 * manager, configuration, device factory, monitor provider and license provider.
 * CreateEyeTrackingEngine combines them with a device opened from the component's URI. Whether
 * black bars are supported is decided for each engine by looking up a fixed key among the
 * installed licenses.
 */
using System;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.EyeTracking
{
    public class EyeTrackingEngineFactory : IEyeTrackingEngineFactory
    {
        private const string BlackBarsSupportedLicenseGuid = "7a55f809-be38-4f55-aa95-5037ddbdade5";

        private readonly IStateManager _stateManager;
        private readonly IConfigurationProvider _configProvider;
        private readonly ITrackerFactory<IConfigurableEyeTracker> _trackerDeviceFactory;
        private readonly IMonitorInfoProvider _monitorInfoProvider;
        private readonly ILicenseInfoProvider _licenseInfoProvider;

        public EyeTrackingEngineFactory(IStateManager stateManager,
                                        IConfigurationProvider configProvider,
                                        IConfigurableEyeTrackerFactory trackerDeviceFactory,
                                        IMonitorInfoProvider monitorInfoProvider,
                                        ILicenseInfoProvider licenseInfoProvider)
        {
            // Every dependency is checked up front, so a missing one fails at construction rather
            // than later when an engine is created.
            if (stateManager == null) { throw new ArgumentNullException("stateManager"); }
            if (configProvider == null) { throw new ArgumentNullException("configProvider", "configProvider is not allowed to be null"); }
            if (trackerDeviceFactory == null) { throw new ArgumentNullException("trackerDeviceFactory", "trackerDeviceFactory is not allowed to be null"); }
            if (monitorInfoProvider == null) { throw new ArgumentNullException("monitorInfoProvider", "monitorInfoProvider is not allowed to be null"); }
            if (licenseInfoProvider == null) { throw new ArgumentNullException("licenseInfoProvider", "licenseInfoProvider is not allowed to be null"); }

            _stateManager = stateManager;
            _configProvider = configProvider;
            _trackerDeviceFactory = trackerDeviceFactory;
            _monitorInfoProvider = monitorInfoProvider;
            _licenseInfoProvider = licenseInfoProvider;
        }

        public IEyeTrackingEngine CreateEyeTrackingEngine(ITrackerComponent trackerComponent)
        {
            // A new device object is created from the component's URI on each call and wrapped in
            // a controller. A null trackerComponent fails here with a NullReferenceException.
            var eyeTrackerController = new EyeTrackerController(_trackerDeviceFactory.Create(trackerComponent.Uri));

            // Licenses are read again on every call, so a license that is added or removed takes
            // effect for the next engine created.
            var supportsBlackBars = _licenseInfoProvider.ReadAllLicenses().ContainsKey(BlackBarsSupportedLicenseGuid);

            return new EyeTrackingEngine(_stateManager, eyeTrackerController, _configProvider, _monitorInfoProvider, supportsBlackBars);
        }
    }
}
