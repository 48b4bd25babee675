/*
 * Keeps one eye tracking host current and switches it as trackers come and go. Availability events
 * from the device manager drive OnDeviceChange. It picks one available tracker, stops the previous
 * host, reuses the cached host for that tracker id or creates one, starts it and announces it
 * through HostChanged. The device manager is started only after two startup signals are both true,
 * and a NullHost stands in until then. Tracker errors and ResetDeviceSet reset the device manager,
 * with calibration timeouts capped by a retry counter, and an enabled mouse emulator replaces any
 * tracker host.
 */
using Tobii.EyeX.Common.Ioc;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Carries the host reported before a switch and the host reported after it. Either may be
    /// null, which the Has flags test. The constructor is internal, so only this assembly creates
    /// these.
    /// </summary>
    public sealed class EyeTrackingHostChangedEventArgs : EventArgs
    {
        internal EyeTrackingHostChangedEventArgs(IEyeTrackingHost previous, IEyeTrackingHost currentHost)
        {
            this.PreviousHost = previous;
            this.CurrentHost = currentHost;
        }

        public IEyeTrackingHost PreviousHost { get; private set; }
        public Boolean HasPreviousHost
        {
            get { return PreviousHost != null; }
        }
        public IEyeTrackingHost CurrentHost { get; private set; }
        public Boolean HasCurrentHost
        {
            get { return CurrentHost != null; }
        }
    }

    public class EyeTrackingHostManager : IEyeTrackingHostManager
    {
        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IConfigurationProvider _configProvider;
        private readonly IEyeTrackingEngineFactory _eyeTrackingEngineFactory;
        private readonly IDeviceManager _deviceManager;
        private readonly IHostFactory _hostFactory;
        private readonly ISingleDeviceSelector _singleDeviceSelector;
        private readonly IMonitorInfoProvider _monitorInfoProvider;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Hosts cached by tracker component id, so switching back to a tracker that is still
        /// available reuses its host. An entry is dropped when its tracker becomes NotAvailable or
        /// the emulator takes over.
        /// </summary>
        private readonly Dictionary<Int32, IEyeTrackingHost> _trackerHosts = new Dictionary<Int32, IEyeTrackingHost>();
        /// <summary>
        /// _host is the host being worked on and _reportedHost is the last one announced through
        /// HostChanged. They differ between the point where OnDeviceChange reassigns _host and the
        /// CurrentActiveHost setter call that follows.
        /// </summary>
        private IEyeTrackingHost _host;
        private IEyeTrackingHost _reportedHost;
        private ITrackerComponent _lastTrackerComponent;

        private Boolean _stateManagerStarted;
        private Boolean _engineStarting;
        private Boolean _useMouseEmulator;

        private readonly SimpleStateProvider _simpleStateProvider;
        private ScreenEnumerator _screenEnumerator;
        private ScreenPlaneProvider _screenPlaneProvider;
        private SelectedMonitorProvider _selectedMonitorProvider;

        /// <summary>
        /// Counts calibration timeouts that led to a reset. At _maxRetries, further timeouts are
        /// ignored. The count returns to 0 when a host is started at least
        /// _retriesResetTimeoutDuration after the last counted retry.
        /// </summary>
        private Int32 _retries;
        private MonotonicTimestamp _lastRetryTimestamp;

        private static readonly Int32 _maxRetries = 5;
        private static readonly TimeSpan _retriesResetTimeoutDuration = TimeSpan.FromSeconds(60);

        public event EventHandler<EyeTrackingHostChangedEventArgs> HostChanged;

        public IEyeTrackingHost CurrentActiveHost
        {
            get { return _host; }
            private set
            {
                // The previous host is taken from _reportedHost rather than _host, because
                // OnDeviceChange has usually replaced _host already. This way listeners get the
                // host they were last told about.
                var previous = _reportedHost;

                _host = value;
                _reportedHost = value;

                HostChanged.Raise(this, new EyeTrackingHostChangedEventArgs(previous, _host));
            }
        }

        public EyeTrackingHostManager(IStateManager stateManager,
                                      IStateComponentManager stateComponentManager,
                                      IConfigurationProvider configurationProvider,
                                      IEyeTrackingEngineFactory eyeTrackingEngineFactory,
                                      IDeviceManager deviceManager,
                                      IHostFactory hostFactory,
                                      IMonitorInfoProvider monitorInfoProvider,
                                      ITimeProvider timeProvider)
        {
            _stateManager = stateManager;
            _configProvider = configurationProvider;
            _stateComponentManager = stateComponentManager;
            _eyeTrackingEngineFactory = eyeTrackingEngineFactory;
            _deviceManager = deviceManager;
            _hostFactory = hostFactory;
            _monitorInfoProvider = monitorInfoProvider;
            _timeProvider = timeProvider;

            _deviceManager.DeviceAvailabilityChanged += OnDeviceChange;
            _singleDeviceSelector = new SingleDeviceSelector();

            _screenEnumerator = new ScreenEnumerator(_stateComponentManager, _stateManager, _configProvider,
                                                     monitorInfoProvider, 1000);
            _screenPlaneProvider = new ScreenPlaneProvider(_stateManager);
            _selectedMonitorProvider = new SelectedMonitorProvider(_stateManager, _stateComponentManager);

            // Each of the two startup signals only records its flag and calls CheckInitFulfilled,
            // so the order in which they arrive does not matter.
            this._stateManager.CreateSimpleStateChangedNotifier<Boolean>(
                "signal.statemanager.done".ToPropertyPath(),
                (done) =>
                {
                    _stateManagerStarted = done;
                    this.LogDebug("GOT SIGNAL STATEMANAGER DONE");
                    CheckInitFulfilled();
                });

            this._stateManager.CreateSimpleStateChangedNotifier<Boolean>(
                "signal.engine.internal.starting".ToPropertyPath(),
                (starting) =>
                {
                    _engineStarting = starting;
                    this.LogDebug("GOT SIGNAL ENGINE STARTING");
                    CheckInitFulfilled();
                });

            this._stateManager.CreateSimpleStateChangedNotifier<Boolean>(
                "global.mouseEyeTrackingEmulatorEnabled".ToPropertyPath(),
                (enabled) =>
                {
                    // The previous value is kept so that the device manager is reset only when the
                    // setting really changes from on to off.
                    var wasEnabled = _useMouseEmulator;
                    _useMouseEmulator = enabled;

                    // OnDeviceChange is called with null arguments here, which works only because
                    // the emulator branch returns before reading e. Turning the emulator off has
                    // the devices reported again, so a tracker's host takes over from it.
                    if (_useMouseEmulator) { OnDeviceChange(null, null); }
                    else if (wasEnabled) { _deviceManager.Reset(); }
                });

            // We provide status information via the state manager
            _simpleStateProvider = new SimpleStateProvider(_stateManager);
            // These providers read _lastTrackerComponent on demand and fall back to an empty
            // string when there is no tracker. OnDeviceChange pushes them after each switch so
            // subscribers see the new values.
            _simpleStateProvider.ProvideForState("eyeTracking.info.platformType".ToPropertyPath(),
                                                 () => _lastTrackerComponent?.PlatformType ?? string.Empty);
            _simpleStateProvider.ProvideForState("internal.eyeTracking.info.subplatformType".ToPropertyPath(),
                                                 () => _lastTrackerComponent?.EyeTrackerInfo.SubplatformType ?? string.Empty);
            _simpleStateProvider.ProvideForState("eyeTracking.info.url".ToPropertyPath(),
                                                 () => _lastTrackerComponent?.Uri.OriginalString ?? string.Empty);

            // Start out with the null host until we get information otherwise.
            if (_host == null)
            {
                // Give an invisible trivial non-running host until it is set.
                if (_host != null) { DisposeHost(); }
                // The startup NullHost begins in Initializing. It is assigned to _host directly,
                // so HostChanged is not raised for it.
                var nullHost = new NullHost();
                _host = nullHost;
                nullHost.Start(EyeTrackingHostState.Initializing);
            }
        }

        /// <summary>
        /// Starts the device manager only while both flags are true. The state moves to
        /// WaitingForDevice only if the current host is still a NullHost.
        /// </summary>
        private void CheckInitFulfilled()
        {
            if (_stateManagerStarted && _engineStarting)
            {
                this.LogDebug("GOT SIGNAL CONDITIONS FULFILLED");
                _deviceManager.Start();

                var nullHost = _host as NullHost;
                nullHost?.UpdateHostState(EyeTrackingHostState.WaitingForDevice);
            }
        }

        /// <summary>
        /// Example: tracker A is active and only B is now available, so the selector returns B. A
        /// is marked inactive and its host is stopped, and also disposed if A is no longer
        /// available. B's cached host is reused or a new one is made, B becomes the default URI,
        /// and the host is started or restarted and announced.
        /// </summary>
        private void OnDeviceChange(Object sender, DeviceChangeEventArgs e)
        {
            if (_useMouseEmulator)
            {
                this.LogInfo(@"Using mouse emulator!");

                // In emulator mode the current tracker's host is dropped from the cache and
                // disposed. The host resolved from the composition container is then started and
                // announced.
                if (_lastTrackerComponent != null) { _trackerHosts.Remove(_lastTrackerComponent.Id); }
                DisposeHost();
                _host = Composition.ResolveInstance<IEyeTrackingHost>();
                _host.Start();

                CurrentActiveHost = _host;
                return;
            }

            // Only components reported as Available are offered to the selector, together with the
            // URI of the last connected tracker.
            var selectedDevice = _singleDeviceSelector.SelectDevice(e.TrackerComponents.Where(trackerComponent => trackerComponent.Availability == AvailabilityStatus.Available),
                                                                    e.LastConnectedTrackerUri);

            // Ignore while nothing changed
            if (selectedDevice == _lastTrackerComponent)
            {
                // The selected tracker is the same as before, so there is nothing to switch. A
                // host still waiting for its device is restarted with it.
                if (selectedDevice != null && _host.State == EyeTrackingHostState.WaitingForDevice) { _host.Restart(selectedDevice); }
                return;
            }

            // Stop current host if there is one
            if (_lastTrackerComponent != null)
            {
                // The old host is always stopped, but it is disposed and removed from the cache
                // only when its tracker is NotAvailable; otherwise it stays cached for reuse.
                // DisposeHost acts on _host, which here still belongs to _lastTrackerComponent.
                _lastTrackerComponent.SetIsInactive();
                _host.Stop();

                if (_lastTrackerComponent.Availability == AvailabilityStatus.NotAvailable)
                {
                    DisposeHost();
                    _trackerHosts.Remove(_lastTrackerComponent.Id);
                }
            }

            // No new device, stop and don't restart!
            if (selectedDevice == null)
            {
                // With no tracker, a started NullHost replaces the old host, and the info states
                // are pushed so they publish empty strings.
                _lastTrackerComponent = null;
                _host = new NullHost();
                _host.Start();

                _simpleStateProvider.PushState("eyeTracking.info.platformType".ToPropertyPath());
                _simpleStateProvider.PushState("internal.eyeTracking.info.subplatformType".ToPropertyPath());
                _simpleStateProvider.PushState("eyeTracking.info.url".ToPropertyPath());

                CurrentActiveHost = _host;
                return; // No device to start
            }

            // Update to new device
            var isNewDevice = true;
            // isNewDevice stays true for a cached host and becomes false for a newly created one,
            // and this chooses between Restart and Start below. A cached host keeps the
            // TrackerError subscription it got when it was created.
            if (_trackerHosts.TryGetValue(selectedDevice.Id, out var existingTrackerHost))
            {
                _host = existingTrackerHost;
            }
            else
            {
                // Head-mounted trackers get a HeadMountedHost; every other integration type gets a
                // tracker component host.
                if (selectedDevice.IntegrationType == EyeTrackerIntegrationType.HeadMounted)
                {
                    _host = _hostFactory.CreateHeadMountedHost();
                }
                else
                {
                    _host = _hostFactory.CreateTrackerComponentHost();
                }

                _host.TrackerError += OnTrackerError;

                _trackerHosts.Add(selectedDevice.Id, _host);
                isNewDevice = false;
            }

            this.LogDebug("Switching host!");
            selectedDevice.SetIsActive();
            _lastTrackerComponent = selectedDevice;
            _configProvider.SetDefaultEyeTrackerUri(selectedDevice.Uri);

            // If we're restarting same device there's no need to wait for a timeout before starting
            if (isNewDevice || _host.IsRunning())
            {
                // This branch is reached for a cached host or one that is already running. Only
                // the Start branch below passes the engine factory.
                this.LogInfo("Restarting " + selectedDevice.Id);
                _host.Restart(selectedDevice);
            }
            else
            {
                // Previous error was so long ago that it should be forgotten so we start from start.
                if (_retries > 0 && _timeProvider.Timestamp - _lastRetryTimestamp >= _retriesResetTimeoutDuration)
                {
                    // Example: five timeouts were counted, the last at 10 s. A host started at 75
                    // s finds 65 s elapsed, which is at least 60 s, so the count goes back to 0. A
                    // host started at 50 s leaves the count at 5.
                    _retries = 0;
                }

                this.LogInfo("Starting " + selectedDevice.Id);
                _host.Start(selectedDevice, _eyeTrackingEngineFactory);
            }

            _simpleStateProvider.PushState("eyeTracking.info.platformType".ToPropertyPath());
            _simpleStateProvider.PushState("internal.eyeTracking.info.subplatformType".ToPropertyPath());
            _simpleStateProvider.PushState("eyeTracking.info.url".ToPropertyPath());
            CurrentActiveHost = _host;
        }

        /// <summary>
        /// Uses ConnectionFailed so the reset always happens and the calibration retry count is
        /// left untouched.
        /// </summary>
        public void ResetDeviceSet()
        {
            OnTrackerError(this, new TrackerErrorEventArgs(EyeXInternalErrorCode.ConnectionFailed));
        }

        /// <summary>
        /// With 5 timeouts already counted, a sixth calibration timeout returns without a reset.
        /// Every other error code resets the device manager.
        /// </summary>
        private void OnTrackerError(Object sender, TrackerErrorEventArgs eventArgs)
        {
            if (eventArgs.EyeXInternalError == EyeXInternalErrorCode.CalibrationTimeout)
            {
                if (_retries >= _maxRetries) { return; } // Max retries reached, give up!

                _lastRetryTimestamp = _timeProvider.Timestamp;
                _retries++;
            }

            this.LogInfo("Resets set of devices.");
            _deviceManager.Reset();
        }

        /// <summary>
        /// Unsubscribes before disposing so the disposed host no longer reaches OnTrackerError. It
        /// neither clears nor replaces _host.
        /// </summary>
        private void DisposeHost()
        {
            if (_host != null)
            {
                this.LogInfo("Disposing host...");
                _host.TrackerError -= OnTrackerError;
                _host.Dispose();
                this.LogInfo("Finished disposing host.");
            }
        }

        /// <summary>
        /// The device manager is stopped and disposed before any host. The loop skips the current
        /// host, which DisposeHost handles at the end, so a host that is both cached and current is
        /// disposed only once.
        /// </summary>
        public void Dispose()
        {
            this.LogInfo("Disposing the EyeTrackingHostManager.");
            if (_deviceManager != null) { _deviceManager.Stop(); _deviceManager.Dispose(); }
            foreach (var trackerHost in _trackerHosts.Values)
            {
                if (trackerHost == _host) { continue; }
                trackerHost.TrackerError -= OnTrackerError;
                trackerHost.Dispose();
            }
            _trackerHosts.Clear();
            DisposeHost();
        }
    }
}
