/*
 * Builds configurable eye trackers for a device URI. The four collaborators given to the
 * constructor are kept and handed, unchanged, to each ConfigurableEyeTracker that Create makes.
 * Every tracker from one factory therefore shares the same Stream Engine factory, driver account
 * provider, stream state info and time provider.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry.Driver;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.EyeTracking
{
    public class DefaultConfigurableEyeTrackerFactory : IConfigurableEyeTrackerFactory
    {
        private readonly IStreamEngineEyeTrackerFactory _streamEngineEyeTrackerFactory;
        private readonly IDriverAccountProvider _driverAccountProvider;
        private readonly IDeviceStreamStateInfo _globalDeviceStreamStateInfo;
        private readonly ITimeProvider _timeProvider;

        public DefaultConfigurableEyeTrackerFactory(IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory,
            IDriverAccountProvider driverAccountProvider, IDeviceStreamStateInfo globalDeviceStreamStateInfo,
            ITimeProvider timeProvider)
        {
            _streamEngineEyeTrackerFactory = streamEngineEyeTrackerFactory;
            _driverAccountProvider = driverAccountProvider;
            _globalDeviceStreamStateInfo = globalDeviceStreamStateInfo;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Makes a fresh tracker on each call and caches nothing, so two calls with the same URI
        /// give two independent trackers.
        /// </summary>
        public IConfigurableEyeTracker Create(Uri uri)
        {
            return new ConfigurableEyeTracker(uri, _streamEngineEyeTrackerFactory, _driverAccountProvider,
                _globalDeviceStreamStateInfo, _timeProvider);
        }
    }
}
