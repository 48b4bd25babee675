/*
 * Keeps a list of ScreenInformationComponent objects in step with the monitors reported by the
 * monitor info provider, and publishes that list under the all-screens state path. Three things
 * call UpdateScreens: display-settings changes, connected-standby power events, and the first read
 * of ScreenInformationComponents. UpdateScreens enumerates the monitors and updates or adds one
 * component per monitor instance id. Monitors that disappear are marked unplugged rather than
 * removed. On any change it pushes the list and raises the all-screens changed signal. After each
 * trigger, background tasks repeat the enumeration a few more times, one timeout apart. The
 * component list, the retry counter and the static-property cache are all touched under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class ScreenEnumerator
    {
        /// <summary>
        /// Shared by every instance and bumped with Interlocked.Increment, so component ids start
        /// at 1 and are never reused in the process, even across enumerators.
        /// </summary>
        private static int _screenCount;

        private readonly List<ScreenInformationComponent> _screens = new List<ScreenInformationComponent>();
        private readonly object _screenListLock = new object();
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IStateManager _stateManager;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IMonitorInfoProvider _monitorInfoProvider;
        /// <summary>
        /// Per-monitor cache of the properties looked up only once: removability and native
        /// resolution. Entries are added on first sight and never removed, so a monitor that comes
        /// back keeps its first values.
        /// </summary>
        private readonly Dictionary<PhysicalMonitorInstanceId, StaticScreenProperties> _staticScreenProperties = new Dictionary<PhysicalMonitorInstanceId, StaticScreenProperties>();
        private readonly ThisProvider _screensProvider;
        /// <summary>
        /// Set after the first UpdateScreens pass that reaches enumeration. Until then, the
        /// ScreenInformationComponents getter runs an update itself.
        /// </summary>
        private bool _screensInitialized;
        private readonly int _enumerationTimeoutMs;

        /// <summary>
        /// Position in the retry sequence run by UpdateScreens: 0 when idle, 1 to 4 while delayed
        /// re-enumerations are pending.
        /// </summary>
        private int _count;

        /// <summary>
        /// A timeout of 0 is allowed and means the delayed re-enumerations run without sleeping; a
        /// negative value throws.
        /// </summary>
        public ScreenEnumerator(IStateComponentManager stateComponentManager, IStateManager stateManager,
            IConfigurationProvider configurationProvider, IMonitorInfoProvider monitorInfoProvider, int enumerationTimeoutMs = 1000)
        {
            if (stateManager == null)
            {
                throw new ArgumentNullException("stateManager");
            }
            if (enumerationTimeoutMs < 0)
            {
                throw new ArgumentException("enumerationTimeoutMs");
            }
            _stateComponentManager = stateComponentManager;
            _stateManager = stateManager;
            _configurationProvider = configurationProvider;
            _monitorInfoProvider = monitorInfoProvider;

            _monitorInfoProvider.DisplaySettingsChanged += DisplaySettingsChanged;
            _configurationProvider.PowerModeChanged += OnPowerModeChanged;

            _screensProvider = new ThisProvider(this);
            // The registered provider reads ScreenInformationComponents, so a state request can
            // trigger the first enumeration.
            _stateComponentManager.RegisterResourceComponent(_screensProvider);

            _enumerationTimeoutMs = enumerationTimeoutMs;
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs powerModeChangedEventArgs)
        {
            // Only ConnectedStandby triggers a refresh; other power modes are ignored.
            if (powerModeChangedEventArgs.Mode == PowerModes.ConnectedStandby)
            {
                this.LogDebug($"### ScreenEnumerator - PowerModeChanged");
                UpdateScreens();
            }
        }

        private void DisplaySettingsChanged(object s, EventArgs args)
        {
            OnDisplaySettingsChanged();
        }

        /// <summary>
        /// Serves the enumerator's component list at the all-screens path, both on request and when
        /// pushed after a change.
        /// </summary>
        private class ThisProvider : IRankedResourceComponent, IRankedStateComponent
        {
            private const string AllScreensStatePath = "component.trackingSpace.allScreens";
            private static readonly IEnumerable<PropertyPath> _providesPaths = new List<PropertyPath> { AllScreensStatePath };

            private readonly ScreenEnumerator _screenEnumerator;

            public ThisProvider(ScreenEnumerator screenEnumerator)
            {
                _screenEnumerator = screenEnumerator;
            }

            public Task<IStateBag> GetState(PropertyPath pathToState)
            {
                if (pathToState.Equals(AllScreensStatePath))
                {
                    return Task.FromResult(StateBag.CreateForValue(AllScreensStatePath, _screenEnumerator.ScreenInformationComponents) as IStateBag);
                }
                else
                {
                    // Any other path yields a completed task holding null.
                    return Task.FromResult<IStateBag>(null);
                }
            }

            public void PushUpdate(IStateSetter stateSetter)
            {
                stateSetter.SetState(StateBag.CreateForValue(AllScreensStatePath, _screenEnumerator.ScreenInformationComponents));
            }

            public IEnumerable<PropertyPath> ProvidesPaths
            {
                get
                {
                    return _providesPaths;
                }
            }

            public int Rank { get { return 2000; } }
        }

        private List<ScreenInformation> EnumerateScreens()
        {
            // Flattens every monitor of every display device into one sequence of instance ids.
            var monitorInstanceIds =
                from device in _monitorInfoProvider.GetAvailableDisplayDevices()
                from monitorInstanceId in _monitorInfoProvider.GetAvailableMonitors(device)
                select monitorInstanceId;
            var screens = new List<ScreenInformation>();
            foreach (var monitorInstanceId in monitorInstanceIds)
            {
                // A monitor that throws is logged and skipped. For this pass it then looks absent
                // to UpdateScreens, which marks its existing component unplugged.
                try
                {
                    var screen = EnumerateScreen(monitorInstanceId);
                    screens.Add(screen);
                }
                catch (Exception e)
                {
                    this.LogWarning("Error occurred while enumerating display '" + monitorInstanceId, e);
                }
            }
            return screens;
        }

        /// <summary>
        /// Any exception from the function is swallowed and the default is returned, so a failed
        /// native-resolution query gives Size.Empty.
        /// </summary>
        private static T TryGetValueOrDefault<T>(Func<T> function, T defaultValue)
        {
            try
            {
                return function();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private sealed class StaticScreenProperties
        {
            public StaticScreenProperties(bool isMachineInternal, Size nativeResolution)
            {
                IsMachineInternal = isMachineInternal;
                NativeResolution = nativeResolution;
            }

            public bool IsMachineInternal { get; private set; }
            public Size NativeResolution { get; private set; }
        }

        private ScreenInformation EnumerateScreen(PhysicalMonitorInstanceId monitorInstanceId)
        {
            StaticScreenProperties staticScreenProperties;
            // Removability and native resolution are queried only the first time an instance id is
            // seen; bounds and duplication are read fresh on every pass. If MonitorIsRemovable
            // throws, nothing is cached and the monitor is skipped for this pass.
            if (!_staticScreenProperties.TryGetValue(monitorInstanceId, out staticScreenProperties))
            {
                var isMachineInternal = !_monitorInfoProvider.MonitorIsRemovable(monitorInstanceId);

                var nativeResolution = TryGetValueOrDefault(
                    () => _monitorInfoProvider.GetMonitorNativeResolution(monitorInstanceId.InstanceId), Size.Empty);

                staticScreenProperties = new StaticScreenProperties(isMachineInternal, nativeResolution);
                _staticScreenProperties.Add(monitorInstanceId, staticScreenProperties);
            }

            // Impersonated monitors are not treated as screens and are always reported as machine
            // internal.
            var isScreen = !monitorInstanceId.IsImpersonated;
            return new ScreenInformation
            {
                IsScreen = isScreen,
                InstanceId = monitorInstanceId,
                IsPluggedIn = true,

                ScreenBounds = _monitorInfoProvider.GetScreenBoundsPixels(monitorInstanceId),
                IsMachineInternal = !isScreen || staticScreenProperties.IsMachineInternal, // Always machine internal if it is impersonated

                NativeResolution = staticScreenProperties.NativeResolution,

                IsDuplicated = _monitorInfoProvider.DisplayDeviceIsDuplicated(monitorInstanceId),
            };
        }

        private void OnDisplaySettingsChanged()
        {
            this.LogDebug($"### ScreenEnumerator - DisplaySettingsChanged");
            UpdateScreens(true);
        }

        /// <summary>
        /// Retry scheme, traced from idle with restart true: _count becomes 1, a task is scheduled,
        /// and the screens are enumerated now. Each task sleeps for the timeout and calls back with
        /// restart false, taking _count to 2, 3 and 4, each scheduling the next. The call that
        /// reaches 5 resets it to 0 and schedules nothing, so one trigger gives five enumerations.
        /// A restart call that lands while _count is 1 to 3 resets it to 0 and returns without
        /// enumerating; the pending task then starts a fresh sequence at 1.
        /// </summary>
        public void UpdateScreens(bool restart = true)
        {
            // The lock is reentrant, so the lazy call from ScreenInformationComponents, which
            // already holds it, does not deadlock. Queued tasks wait on it until the current pass
            // ends.
            lock (_screenListLock)
            {
                _count++;

                if (restart)
                {
                    if (_count > 1 && _count < 5)
                    {
                        _count = 0;
                        return;
                    }
                }
                else
                {
                    if (_count >= 5)
                    {
                        _count = 0;
                    }
                }

                if (_count > 0 && _count < 5)
                {
                    // Scheduled before enumerating; the thread-pool task re-enters this method
                    // after its delay and once the lock is free.
                    Task.Run(() =>
                    {
                        if (_enumerationTimeoutMs > 0)
                        {
                            Thread.Sleep(_enumerationTimeoutMs);
                        }
                        UpdateScreens(false);
                    });
                }

                var screens = EnumerateScreens();

                // Pairs each existing component with the freshly enumerated screen of the same
                // instance id, or with null when that monitor was not found.
                var p = _screens
                    .Select(screenComponent => new
                    {
                        screenComponent,
                        newScreenInformation = screens.FirstOrDefault(screen => screen.InstanceId.Equals(screenComponent.ScreenInformation.InstanceId))
                    })
                    .ToList();

                var hasChanges = false;

                foreach (var item in p)
                {
                    // Components are never removed. A missing monitor gets a copy of its last
                    // information with IsPluggedIn false, and only the first pass that misses it
                    // counts as a change.
                    if (item.newScreenInformation == null)
                    {
                        // Handle unplugging
                        if (item.screenComponent.ScreenInformation.IsPluggedIn)
                        {
                            item.screenComponent.ScreenInformation = new ScreenInformation
                            {
                                IsScreen = item.screenComponent.ScreenInformation.IsScreen,
                                InstanceId = item.screenComponent.ScreenInformation.InstanceId,
                                IsMachineInternal = item.screenComponent.ScreenInformation.IsMachineInternal,
                                ScreenBounds = item.screenComponent.ScreenInformation.ScreenBounds,
                                NativeResolution = item.screenComponent.ScreenInformation.NativeResolution,
                                IsDuplicated = item.screenComponent.ScreenInformation.IsDuplicated,
                                IsPluggedIn = false
                            };
                            hasChanges = true;
                        }
                    }
                    else if (!item.screenComponent.ScreenInformation.Equals(item.newScreenInformation))
                    {
                        item.screenComponent.ScreenInformation = item.newScreenInformation;
                        hasChanges = true;
                    }
                }

                // Monitors with no component yet get a new one with the next global id and are
                // registered as provider components.
                foreach (var screen in screens.Where(screen => !_screens.Any(component => component.ScreenInformation.InstanceId.Equals(screen.InstanceId))))
                {
                    var id = Interlocked.Increment(ref _screenCount);
                    var screenComponent = new ScreenInformationComponent(screen, id, _stateManager);
                    _screens.Add(screenComponent);
                    _stateComponentManager.RegisterProviderComponent(screenComponent);
                    hasChanges = true;
                }

                _screensInitialized = true;

                // Subscribers hear only about real changes: the list is pushed to the state
                // manager and the all-screens changed signal is set.
                if (hasChanges)
                {
                    this.LogDebug($"### ScreenEnumerator - enumerated:" + screens.Aggregate("", (str, screenInfo) => str + "\r\n[" + screenInfo + "]"));
                    _screensProvider.PushUpdate(_stateManager);
                    _stateManager.SetStateValueAsync("signal.component.trackingSpace.allScreens.changed", true);
                }
            }
        }

        public IEnumerable<ScreenInformationComponent> ScreenInformationComponents
        {
            get
            {
                // The lock is held while copying, so callers get a snapshot of the list.
                lock (_screenListLock)
                {
                    // If nothing has been enumerated yet, the first read runs UpdateScreens while
                    // still holding the lock.
                    if (!_screensInitialized)
                    {
                        this.LogDebug($"### ScreenEnumerator - Lazy init");
                        UpdateScreens();
                    }

                    return _screens.ToList();
                }
            }
        }
    }
}
