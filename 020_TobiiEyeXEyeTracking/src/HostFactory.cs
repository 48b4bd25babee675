/*
 * Creates hosts for EyeTrackingHostManager. Tracker component hosts get the shared state manager,
 * state component manager and monitor info provider, while head-mounted hosts need none of these.
 */
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking
{
    public class HostFactory : IHostFactory
    {
        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IMonitorInfoProvider _monitorInfoProvider;

        public HostFactory(IStateManager stateManager, IStateComponentManager stateComponentManager, IMonitorInfoProvider monitorInfoProvider)
        {
            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;
            _monitorInfoProvider = monitorInfoProvider;
        }

        /// <summary>
        /// Each call returns a new host; EyeTrackingHostManager caches hosts per tracker.
        /// </summary>
        public IEyeTrackingHost CreateTrackerComponentHost()
        {
            return new TrackerComponentHost(_stateManager, _stateComponentManager, _monitorInfoProvider);
        }

        public IEyeTrackingHost CreateHeadMountedHost()
        {
            return new HeadMountedHost();
        }
    }
}
