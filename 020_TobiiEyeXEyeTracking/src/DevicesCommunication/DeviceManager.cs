/*
 * Keeps a set of known eye trackers in step with device-list notifications from the low-level
 * device manager, and raises DeviceAvailabilityChanged with the trackers that are usable. The
 * notification handler only queues each change and signals a wait event. A consumer thread started
 * by Start drains the queue through HandleDeviceListChange, which connects to added trackers to
 * refresh their state, marks removed ones unplugged and tracks the last connected integrated
 * tracker. Failed connections are retried by re-queuing the change after a delay. Tracker contexts
 * and firmware-update flags change only along this consumer path, and Stop cancels and joins the
 * consumer before stopping the low-level manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public class DeviceManager : IDeviceManager
    {
        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly ITrackerFactory<IConfigurableEyeTracker> _configurableEyeTrackerFactory;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly ILastConnectedTrackerManager _lastConnectedTrackerManager;
        private readonly ITrackerComponentFactory _trackerComponentFactory;
        private readonly IFirmwareUpgradeStateSignaller _firmwareUpgradeStateSignaller;
        private readonly ILowLevelDeviceManager _lowLevelDeviceManager;

        /// <summary>
        /// Remaining reconnection retries; 0 means no retry cycle is active. The consumer thread
        /// writes it, and the delayed retry continuations on the thread pool read it.
        /// </summary>
        private int _retriesLeft;
        /// <summary>
        /// Holds the last firmware-update state passed to the signaller. The "firmwareUpdate.state"
        /// provider reads it, and UpdateFirmwareUpgradeState compares against it so that a signal
        /// goes out only when the state changes.
        /// </summary>
        private FirmwareUpdateInformation.UpdateState _lastSignaledFirmwareUpdateState;
        private readonly SimpleStateProvider _firmwareStateProvider;

        /// <summary>
        /// Tracker contexts keyed by the URI's original string. Entries are added but never
        /// removed, so a tracker that is unplugged and plugged in again reuses its context and
        /// device id.
        /// </summary>
        private readonly Dictionary<string, TrackerContext> _trackers = new Dictionary<string, TrackerContext>();
        /// <summary>
        /// Added events set entries here and Removed events clear them. Any true value makes UpdateFirmwareUpgradeState signal
        /// "updating".
        /// </summary>
        private readonly Dictionary<Uri, bool> _trackerDeviceIsInFimrwareUpdate = new Dictionary<Uri, bool>();
        /// <summary>
        /// Start and Stop each test and flip this flag with CompareAndSet while holding
        /// _startStopLock.
        /// </summary>
        private readonly AtomicBoolean _running = new AtomicBoolean(false);
        // Start runs on the state manager's notifier and Stop on the disposing thread: one at a time.
        private readonly object _startStopLock = new object();

        /// <summary>
        /// Created in the constructor but started only in Start; Stop wakes it and then joins it.
        /// </summary>
        private readonly Thread _deviceChangeConsumerThread;
        /// <summary>
        /// Any thread can fill this through LowLevelDeviceManagerOnDeviceListChanged, including the
        /// delayed retries, but only the consumer thread drains it.
        /// </summary>
        private readonly ConcurrentQueue<DeviceListChangedEventArgs> _deviceChanges =
            new ConcurrentQueue<DeviceListChangedEventArgs>();
        /// <summary>
        /// The event is auto-reset. A Set that arrives while the consumer is still draining leaves
        /// the event signalled, so the next WaitOne returns at once and no queued change waits for
        /// a further signal.
        /// </summary>
        private readonly AutoResetEvent _deviceChangeWaitEvent = new AutoResetEvent(false);
        /// <summary>
        /// The first Stop cancels this and it is never reset. That ends the consumer loop and makes
        /// every later Start return false.
        /// </summary>
        private readonly CancellationTokenSource _deviceChangeConsumerCts = new CancellationTokenSource();

        public event EventHandler<DeviceChangeEventArgs> DeviceAvailabilityChanged;

        public DeviceManager(
            IStateManager stateManager,
            IStateComponentManager stateComponentManager,
            IConfigurationProvider configurationProvider,
            IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory,
            IConfigurableEyeTrackerFactory configurableEyeTrackerFactory,
            ILastConnectedTrackerManager lastConnectedTrackerManager,
            ITrackerComponentFactory trackerComponentFactory,
            IFirmwareUpgradeStateSignaller firmwareUpgradeStateSignaller,
            ILowLevelDeviceManager lowLevelDeviceManager)
        {
            if (stateManager == null)
            {
                throw new ArgumentNullException("stateManager");
            }
            if (stateComponentManager == null)
            {
                throw new ArgumentNullException("stateComponentManager");
            }
            if (streamEngineEyeTrackerFactory == null)
            {
                throw new ArgumentNullException("streamEngineEyeTrackerFactory");
            }
            if (configurableEyeTrackerFactory == null)
            {
                throw new ArgumentNullException("configurableEyeTrackerFactory");
            }
            if (lastConnectedTrackerManager == null)
            {
                throw new ArgumentNullException("lastConnectedTrackerManager");
            }
            if (trackerComponentFactory == null)
            {
                throw new ArgumentNullException("trackerComponentFactory");
            }
            if (firmwareUpgradeStateSignaller == null)
            {
                throw new ArgumentNullException("firmwareUpgradeStateSignaller");
            }
            if (lowLevelDeviceManager == null)
            {
                throw new ArgumentNullException("lowLevelDeviceManager");
            }

            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;
            _configurableEyeTrackerFactory = configurableEyeTrackerFactory;
            _configurationProvider = configurationProvider;
            _lastConnectedTrackerManager = lastConnectedTrackerManager;
            _trackerComponentFactory = trackerComponentFactory;
            _firmwareUpgradeStateSignaller = firmwareUpgradeStateSignaller;
            _lowLevelDeviceManager = lowLevelDeviceManager;

            // Subscribed here rather than in Start, so changes reported before Start are queued
            // and handled once the consumer thread runs.
            _lowLevelDeviceManager.DeviceListChanged += LowLevelDeviceManagerOnDeviceListChanged;
            _firmwareStateProvider = new SimpleStateProvider(_stateManager);
            // The lambda reads the field when it is called, so the provided state follows the last
            // signalled firmware-update state.
            _firmwareStateProvider.ProvideForState(
                "firmwareUpdate.state", () => _lastSignaledFirmwareUpdateState);
            _deviceChangeConsumerThread = new Thread(ConsumeDeviceListChanges);
        }

        /// <summary>
        /// Subscribes to power-mode changes and starts the low-level manager and the consumer
        /// thread. Returns false without doing anything after a Stop or when the running-flag check
        /// fails.
        /// </summary>
        public bool Start()
        {
            lock (_startStopLock)
            {
                // A manager stopped once stays stopped, even when its start signal comes late.
                if (_deviceChangeConsumerCts.IsCancellationRequested || _running.CompareAndSet(true, false))
                {
                    return false;
                }

                this.LogInfo("DeviceManager Starting");

                // The same refresh runs again on every power resume through OnPowerModeChanged.
                _lastConnectedTrackerManager.RefreshLastConnectedEyeTrackerTimestamp();

                // Reset so that the first UpdateFirmwareUpgradeState after start compares against
                // None and signals only if a tracker is updating.
                _lastSignaledFirmwareUpdateState = FirmwareUpdateInformation.UpdateState.None;

                _configurationProvider.PowerModeChanged += OnPowerModeChanged;

                // The low-level manager starts before the consumer thread; any changes it reports
                // in between wait in the queue.
                _lowLevelDeviceManager.Start();
                _deviceChangeConsumerThread.Start();

                return true;
            }
        }

        /// <summary>
        /// Order of teardown: power-mode handling is removed, the consumer thread is finished, the
        /// low-level source is stopped, and the firmware state is signalled as None.
        /// </summary>
        public bool Stop()
        {
            lock (_startStopLock)
            {
                // Cancellation comes before the flag check and happens even when that check fails,
                // so a Stop on a manager that never ran still blocks any later Start.
                _deviceChangeConsumerCts.Cancel();
                if (!_running.CompareAndSet(false, true))
                {
                    return false;
                }

                _configurationProvider.PowerModeChanged -= OnPowerModeChanged;
                // Wakes the consumer from WaitOne so it sees the cancellation and leaves its loop;
                // without this, Join would block until another device change arrived.
                _deviceChangeWaitEvent.Set();
                // Blocks until any change being handled has finished. Retry continuations still
                // waiting on their delay can enqueue after this, but nothing drains the queue any
                // more.
                _deviceChangeConsumerThread.Join();
                _lowLevelDeviceManager.Stop();

                // Clears any firmware-update indication through the signaller, whatever state was
                // last signalled.
                _firmwareUpgradeStateSignaller.Signal(FirmwareUpdateInformation.UpdateState.None, string.Empty);

                this.LogInfo("DeviceManager Stopped");

                return true;
            }
        }

        public void Reset()
        {
            _lowLevelDeviceManager.Reset();
        }

        public void Dispose()
        {
            Stop();
            // Stop has already joined the consumer thread, which is the only place the event is
            // raised.
            DeviceAvailabilityChanged = null;
        }

        /// <summary>
        /// Drains every queued change, then sleeps on the wait event until a new change or Stop
        /// signals it. Retry budget traced: the first failure sets _retriesLeft to 5 and re-queues
        /// the change after 15 s. Failures two to five lower it to 4, 3, 2 and 1, each with a
        /// retry. The sixth consecutive failure brings it to 0, logs the fatal error and ends the
        /// thread.
        /// </summary>
        private void ConsumeDeviceListChanges()
        {
            while (!_deviceChangeConsumerCts.IsCancellationRequested)
            {
                // Changes are handled one at a time in queue order, so an Added and a later
                // Removed for the same URL apply in that order.
                while (_deviceChanges.TryDequeue(out var lldmDeviceListChangedEventArgs))
                {
                    bool success = HandleDeviceListChange(lldmDeviceListChangedEventArgs);

                    if (success)
                    {
                        if (_retriesLeft > 0)
                        {
                            this.LogInfo("Cancelled reconnection retries as connections are working again.");
                        }
                        // Resetting the budget means the next failure starts a fresh cycle of five
                        // retries.
                        _retriesLeft = 0;
                    }
                    else
                    {
                        _retriesLeft = _retriesLeft == 0 ? 5 : _retriesLeft - 1;
                        if (_retriesLeft > 0)
                        {
                            // A new args object with the same URL and type is re-queued, so the
                            // retry goes through the normal queue path like a new notification.
                            var changedArgsCopy = new DeviceListChangedEventArgs(
                                lldmDeviceListChangedEventArgs.Url,
                                lldmDeviceListChangedEventArgs.Type);
                            this.LogInfo(
                                $"Failed to get device set changes. Will retry connection in {15} seconds. {_retriesLeft} retries left.");
                            Task.Delay(TimeSpan.FromSeconds(15))
                                .ContinueWith(delayTask =>
                                {
                                    // Checked when the delay expires, not when the retry was
                                    // scheduled; a success handled in the meantime has set the
                                    // counter to 0, and the re-queue is skipped.
                                    if (_retriesLeft > 0)
                                    {
                                        LowLevelDeviceManagerOnDeviceListChanged(this, changedArgsCopy);
                                    }
                                    else
                                    {
                                        this.LogInfo("Reconnection attempt was skipped as connections are working again.");
                                    }
                                });
                        }
                        else
                        {
                            var exception = new TimeoutException(
                                "Reconnection to devices timed out. This is a fatal unrevoverable error. Please restart Tobii Service.");
                            this.LogError("FATAL connection error! Will stop trying.", exception);
                            // Returning ends the consumer thread, and changes queued after this
                            // stay in the queue unhandled.
                            return;
                        }
                    }
                }

                // Also returns when Stop sets the event, so the loop condition can see the
                // cancellation.
                _deviceChangeWaitEvent.WaitOne();
            }
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs powerModeChangedEventArgs)
        {
            this.LogDebug("DeviceManager Power mode changed: " + powerModeChangedEventArgs.Mode);
            // Only Resume acts; other power modes are just logged.
            if (powerModeChangedEventArgs.Mode == PowerModes.Resume)
            {
                _lastConnectedTrackerManager.RefreshLastConnectedEyeTrackerTimestamp();
            }
        }

        /// <summary>
        /// Runs on whichever thread raises the low-level event, and on thread-pool threads for
        /// retries. It only queues and signals, so those threads are never held up by connection
        /// work.
        /// </summary>
        private void LowLevelDeviceManagerOnDeviceListChanged(object sender,
            DeviceListChangedEventArgs deviceListChangedEventArgs)
        {
            _deviceChanges.Enqueue(deviceListChangedEventArgs);
            _deviceChangeWaitEvent.Set();
        }

        /// <summary>
        /// Returns false only when an Added change failed with ConnectionFailed, which is the one
        /// case the consumer retries. Malformed URLs, firmware upgrades, other connection errors
        /// and Removed changes all return true. Raises DeviceAvailabilityChanged whenever something
        /// changed, and a failed add also counts as a change.
        /// </summary>
        private bool HandleDeviceListChange(DeviceListChangedEventArgs deviceListChangedEventArgs)
        {
            // A URL that is not a well-formed absolute URI is dropped and counted as a success, so
            // it never triggers retries.
            if (!Uri.IsWellFormedUriString(deviceListChangedEventArgs.Url, UriKind.Absolute))
            {
                return true;
            }
            var deviceListUri = new Uri(deviceListChangedEventArgs.Url);

            Uri lastConnectedTrackerUriChange = null;
            var hasChanges = false;

            var hasNoIssues = true;

            switch (deviceListChangedEventArgs.Type)
            {
                case DeviceListChangeType.Added:
                    // The pause decision is read from state at the moment of each add.
                    if (!TryAddOrUpdateTrackerContext(
                        new Uri(deviceListChangedEventArgs.Url),
                        ShouldPauseRecentlyConnectedTracker(),
                        out hasChanges,
                        out var connectionFailed,
                        out var addedContext))
                    {
                        // A failed add still counts as a change, so the event is raised with the
                        // current set even though no context was updated.
                        hasChanges = true;
                        hasNoIssues = !connectionFailed;
                    }
                    else
                    {
                        // Only Integrated and Integrated2Screen trackers become the last connected
                        // tracker; other integration types leave the stored one as it was.
                        if (addedContext.TrackerDeviceStateComponent.IntegrationType == EyeTrackerIntegrationType.Integrated
                            || addedContext.TrackerDeviceStateComponent.IntegrationType ==
                            EyeTrackerIntegrationType.Integrated2Screen)
                        {
                            lastConnectedTrackerUriChange = addedContext.TrackerComponent.Uri;
                        }
                    }
                    break;

                case DeviceListChangeType.Removed:
                    // Matches on the original string of the state component's URI. A Removed
                    // change for an unknown URL changes no context but still clears that URL's
                    // firmware flag.
                    var deviceContext =
                        _trackers.Values.SingleOrDefault(context =>
                            context.TrackerDeviceStateComponent.Uri.OriginalString.Equals(
                                deviceListChangedEventArgs.Url));
                    if (deviceContext != null)
                    {
                        // The context stays in _trackers, only flagged as unplugged, so
                        // GetConnectedDevices leaves it out until it is added again.
                        deviceContext.TrackerDeviceStateComponent.IsTrackerPluggedIn = false;
                        hasChanges = true;
                    }
                    _trackerDeviceIsInFimrwareUpdate.Remove(deviceListUri);
                    break;

                default:
                    this.LogWarning("Unhandled device state change type: " + deviceListChangedEventArgs.Type);
                    break;
            }

            // A newly added integrated tracker forces an event and is stored; otherwise the stored
            // last connected URI is passed with the event.
            if (lastConnectedTrackerUriChange != null)
            {
                hasChanges = true;
                _lastConnectedTrackerManager.SetLastConnectedEyeTracker(lastConnectedTrackerUriChange);
            }
            else
            {
                lastConnectedTrackerUriChange = _lastConnectedTrackerManager.GetLastConnectedTrackerUri();
            }

            // Runs for every well-formed change, so a Removed change for an updating tracker can
            // clear the firmware indication.
            UpdateFirmwareUpgradeState();

            if (!hasChanges)
            {
                this.LogInfo("DeviceManager No change to devices or device states");
                return hasNoIssues;
            }

            LogDeviceInformation();

            // A new list is built for every event, so handlers can keep it while contexts change
            // later.
            var connectedDevices = GetConnectedDevices();

            this.LogDebug("DeviceManager Raising device change event (availableDeviceCount=" +
                          connectedDevices.Count + ")");
            DeviceAvailabilityChanged.RaiseSafe(this,
                new DeviceChangeEventArgs(connectedDevices, lastConnectedTrackerUriChange));

            return hasNoIssues;
        }

        /// <summary>
        /// Signals and pushes the state only when the combined flag differs from the last signalled
        /// value. Example: with two trackers, one of them reporting a firmware upgrade, "updating"
        /// is signalled once; later changes while that flag is still true do nothing. Once its
        /// entry is false or removed, None is signalled and pushed once.
        /// </summary>
        private void UpdateFirmwareUpgradeState()
        {
            var hasDeviceWithFirmwareUpdate =
                _trackerDeviceIsInFimrwareUpdate.Any(device => device.Value == true);
            if (hasDeviceWithFirmwareUpdate)
            {
                if (_lastSignaledFirmwareUpdateState == FirmwareUpdateInformation.UpdateState.updating)
                {
                    return;
                }

                _firmwareUpgradeStateSignaller.Signal(
                    FirmwareUpdateInformation.UpdateState.updating,
                    "Upgrading Firmware");
                _lastSignaledFirmwareUpdateState = FirmwareUpdateInformation.UpdateState.updating;
                _firmwareStateProvider.PushState("firmwareUpdate.state");
            }
            else
            {
                // No current firmware update
                if (_lastSignaledFirmwareUpdateState != FirmwareUpdateInformation.UpdateState.None)
                {
                    _firmwareUpgradeStateSignaller.Signal(
                        FirmwareUpdateInformation.UpdateState.None, string.Empty);
                    _lastSignaledFirmwareUpdateState = FirmwareUpdateInformation.UpdateState.None;
                    _firmwareStateProvider.PushState("firmwareUpdate.state");
                }
            }
        }

        private List<ITrackerComponent> GetConnectedDevices()
        {
            var availableTrackers = new List<ITrackerComponent>(_trackers.Count);
            // A tracker counts as connected only when it is resolved, still plugged in and not
            // NotAvailable. Unplugged contexts remain in _trackers but are filtered out here.
            availableTrackers.AddRange(_trackers
                .Values
                .Where(context => context.TrackerComponent.IsResolved &&
                                  context.TrackerDeviceStateComponent.IsTrackerPluggedIn &&
                                   context.TrackerComponent.Availability != AvailabilityStatus.NotAvailable)
                .Select(context => context.TrackerComponent));
            return availableTrackers;
        }

        /// <summary>
        /// Pauses only when the pause/resume feature is on and eye tracking is turned off. When the
        /// state is missing, the fallbacks give false and true, so the tracker is not paused.
        /// </summary>
        private bool ShouldPauseRecentlyConnectedTracker()
        {
            var isPauseResumeTrackerFeatureEnabled =
                _stateManager.GetStateValueOrFallback("features.pauseresumetracker.enabled", false);
            var eyeTrackingEnabled =
                _stateManager.GetStateValueOrFallback("global.eyeTrackingEnabled", true);

            return isPauseResumeTrackerFeatureEnabled && !eyeTrackingEnabled;
        }

        /// <summary>
        /// Opens a short-lived connection to read device information into the tracker's context.
        /// Returns true only when it connected and read the state; hasChange then tells whether
        /// that state differed. It returns false on a firmware upgrade in progress (the flag is
        /// set), on a connection error (connectionFailed is set only for ConnectionFailed), or on
        /// any exception, including a failed state read. On false, trackerContextOut may already be
        /// set and a new context may already be in _trackers.
        /// </summary>
        private bool TryAddOrUpdateTrackerContext(Uri uri,
            bool shouldPauseRecentlyConnectedTracker,
            out bool hasChange,
            out bool connectionFailed,
            out TrackerContext trackerContextOut)
        {
            trackerContextOut = null;
            hasChange = false;
            connectionFailed = false;

            try
            {
                // The tracker is disposed when the block exits, on every return and exception, so
                // the connection lasts only while state is read and the optional pause is sent.
                using (var tracker = _configurableEyeTrackerFactory.Create(uri))
                {
                    EyeXInternalErrorCode connectionResult = tracker.Connect();
                    if (connectionResult == EyeXInternalErrorCode.FirmwareUpgradeInProgress)
                    {
                        this.LogInfo("Firmware update in progress");
                        // Marked before returning false so that UpdateFirmwareUpgradeState sees
                        // the upgrade; no context exists for the tracker yet.
                        _trackerDeviceIsInFimrwareUpdate[uri] = true;
                        return false;
                    }
                    else if (connectionResult != EyeXInternalErrorCode.Success)
                    {
                        if (connectionResult == EyeXInternalErrorCode.ConnectionFailed)
                        {
                            this.LogWarning(
                                "Device manager error while retrieving information from tracker: Connection failed. Reconnecting.");
                            // A reconnect is requested here, but the caller still reports the
                            // failure, so the consumer schedules a retry of the whole change.
                            tracker.Reconnect();
                            connectionFailed = true;
                        }
                        else
                        {
                            this.LogWarning(
                                $"Device manager error while retrieving information from tracker: No connection (error code:{connectionResult}).");
                        }
                        return false;
                    }

                    // A successful connection clears any earlier upgrade flag for this URI.
                    _trackerDeviceIsInFimrwareUpdate[uri] = false;

                    GetOrCreateTrackerContext(uri, out trackerContextOut);
                    // A failed read becomes an exception that is caught below, so the method
                    // reports false with hasChange reset.
                    if (!TryUpdateDeviceStateFromTracker(trackerContextOut.TrackerDeviceStateComponent, tracker,
                        out hasChange))
                    {
                        throw new EyeXInternalException(
                            "DeviceManager Connection to device failed with error code: " + connectionResult,
                            connectionResult);
                    }

                    // Unresolved dependencies are only logged and the add still succeeds;
                    // GetConnectedDevices reports the tracker only once IsResolved is true.
                    if (!trackerContextOut.TrackerComponent.ResolveDependencies())
                    {
                        this.LogDebug("DeviceManager Unable to resolve tracker device: " +
                                      trackerContextOut.TrackerComponent.GetFirstResolveError());
                    }

                    // The pause is sent after the state is read, so device information is current
                    // even for a paused tracker; a failed pause is only logged.
                    if (shouldPauseRecentlyConnectedTracker)
                    {
                        this.LogInfo("Pausing the connected tracker, uri: " + uri.OriginalString);
                        var pauseResult = tracker.Pause();
                        if (pauseResult != EyeXInternalErrorCode.Success)
                        {
                            this.LogWarning("Failed to pause tracker, error code " + pauseResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                hasChange = false;
                this.LogWarning("Error while connecting to tracker on url '" + uri.OriginalString + "' using lower layers", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when a context was created; the caller ignores the result. Device ids come
        /// from the dictionary count, and because entries are never removed they run 0, 1, 2 in
        /// order of first successful connection. Example: trackers A then B get ids 0 and 1; A
        /// removed and re-added keeps 0, and a third tracker C gets 2.
        /// </summary>
        private bool GetOrCreateTrackerContext(Uri uri, out TrackerContext trackerContext)
        {
            if (!_trackers.TryGetValue(uri.OriginalString, out trackerContext))
            {
                var deviceId = _trackers.Count;
                var primaryTrackingSpaceProviderComponent =
                    new PrimaryTrackingSpaceProviderComponent(deviceId, _stateManager, _stateComponentManager);
                // Both provider components are registered with the state component manager before
                // the tracker component is created for the same device id.
                _stateComponentManager.RegisterProviderComponent(primaryTrackingSpaceProviderComponent);
                
                var trackerStateComponent = new TrackerDeviceStateComponent(_stateManager, deviceId, uri);
                _stateComponentManager.RegisterProviderComponent(trackerStateComponent);

                var trackingComponent = _trackerComponentFactory.Create(deviceId);
                
                trackerContext = new TrackerContext(trackerStateComponent, trackingComponent);
                _trackers.Add(uri.OriginalString, trackerContext);
                return true;
            }
            return false;
        }

        /// <summary>
        /// All device properties are read before UpdateDeviceState is called, so an exception from
        /// any read leaves the state component unchanged. The bool that UpdateDeviceState returns
        /// becomes trackerDeviceStateChanged.
        /// </summary>
        private bool TryUpdateDeviceStateFromTracker(TrackerDeviceStateComponent trackerDeviceStateComponent,
            IConfigurableEyeTracker tracker, out bool trackerDeviceStateChanged)
        {
            try
            {
                var platformType = tracker.GetPlatformType();

                var eyeTrackerDeviceInfo = tracker.EyeTracker.GetDeviceInfo();
                var hasWritableDisplayArea = tracker.IsXConfigWritable;
                var isPowerSaveCapable = tracker.IsPowerSaveCapabilityAvailable;
                var isWakeOnGazeCapable = tracker.IsWakeOnGazeCapabilityAvailable;

                var integrationType = tracker.IntegrationType;
                var subplatformType = tracker.SubplatformType;

                var supportedStreamTypes = tracker.GetSupportedStreamTypes();

                var builtInDisplayArea = tracker.GetDisplayArea();
                var mountingGeometry = tracker.GetMountingGeometry();

                trackerDeviceStateChanged = trackerDeviceStateComponent.UpdateDeviceState(
                    eyeTrackerDeviceInfo.serial_number,
                    supportedStreamTypes,
                    integrationType,
                    eyeTrackerDeviceInfo.firmware_version,
                    eyeTrackerDeviceInfo.generation,
                    eyeTrackerDeviceInfo.model,
                    hasWritableDisplayArea,
                    isPowerSaveCapable,
                    isWakeOnGazeCapable,
                    platformType,
                    subplatformType,
                    true,
                    builtInDisplayArea,
                    mountingGeometry);
            }
            catch (Exception ex)
            {
                this.LogWarning("Device manager error while retrieving information from tracker", ex);
                trackerDeviceStateChanged = false;
                return false;
            }

            return true;
        }

        private void LogDeviceInformation()
        {
            var sortedContexts = new List<TrackerContext>(_trackers.Values);
            // Sorts descending by Id, because b minus a puts larger ids first; ids 0, 1 and 2 are
            // logged as 2, 1, 0.
            sortedContexts.Sort((a, b) => b.TrackerDeviceStateComponent.Id - a.TrackerDeviceStateComponent.Id);

            var sb = new StringBuilder("### DeviceManager Current device information: ");

            // An empty list only gets a placeholder; the loop below then adds nothing.
            if (sortedContexts.IsEmpty())
            {
                sb.Append("<No devices found>");
            }

            foreach (var context in sortedContexts)
            {
                sb.AppendLine();
                var trackerDeviceState = context.TrackerDeviceStateComponent;
                var trackerComponent = context.TrackerComponent;

                // Each tracker has its own try, so a failing property read replaces only that
                // tracker's entry with the error message.
                try
                {
                    sb.Append("### [")
                    .Append("id=").Append(trackerDeviceState.Id).Append(", ")
                    .Append("generation=").Append(trackerDeviceState.Generation).Append(", ")
                    .Append("model=").Append(trackerDeviceState.Model).Append(", ")
                    .Append("firmwareVersion=").Append(trackerDeviceState.FirmwareVersion).Append(", ")
                    .Append("availability=").Append(trackerComponent.Availability).Append(", ")
                    .Append("isPluggedIn=").Append(trackerComponent.IsPluggedIn).Append(", ")
                    .Append("isResolved=").Append(trackerComponent.IsResolved).Append(", ")
                    .Append("isValid=").Append(trackerComponent.IsValid).Append(", ")
                    .Append("validationErrors=").Append("{")
                    .Append(string.Join(",", trackerComponent.ValidationErrors.ToArray()))
                    .Append("}, ")
                    .Append("integrationType=").Append(trackerDeviceState.IntegrationType).Append(", ")
                    .Append("supportedStreamTypes={")
                    .Append(string.Join(",", trackerComponent.SupportedStreamTypes.ToArray()))
                    .Append("}, ")
                    .Append("hasWritableDisplayArea=").Append(trackerDeviceState.IsXConfigWritable).Append(", ")
                    .Append("isPowerSaveCapable=").Append(trackerDeviceState.IsPowerSaveCapable).Append(", ")
                    .Append("isWakeOnGazeCapable=").Append(trackerDeviceState.IsWakeOnGazeCapable).Append(", ")
                    .Append("displayArea={topLeft=")
                    .Append(Vector3.Round(trackerDeviceState.BuiltInDisplayArea.TopLeft,
                        2, MidpointRounding.AwayFromZero))
                    .Append(", topRight=")
                    .Append(Vector3.Round(trackerDeviceState.BuiltInDisplayArea.TopRight,
                        2, MidpointRounding.AwayFromZero))
                    .Append(", bottomLeft=")
                    .Append(Vector3.Round(trackerDeviceState.BuiltInDisplayArea.BottomLeft,
                        2, MidpointRounding.AwayFromZero))
                    .Append("}, ")
                    .Append("lastUpdated=").Append(trackerDeviceState.LastUpdateDateTime)
                    .Append("]");
                }
                catch (Exception e)
                {
                    sb.Append("### [")
                    .Append("id=").Append(trackerDeviceState.Id).Append(", ")
                    .Append("Problem while retrieving logging information (non-fatal): " + e.Message)
                    .AppendLine("]");
                }
            }

            this.LogDebug(sb.ToString());
        }

        /// <summary>
        /// Pairs the device state component and the tracker component created for the same device
        /// id; both stay fixed for the life of the context.
        /// </summary>
        private sealed class TrackerContext
        {
            public readonly ITrackerComponent TrackerComponent;
            public readonly TrackerDeviceStateComponent TrackerDeviceStateComponent;

            public TrackerContext(TrackerDeviceStateComponent trackerDeviceStateComponent, ITrackerComponent trackerComponent)
            {
                TrackerDeviceStateComponent = trackerDeviceStateComponent;
                TrackerComponent = trackerComponent;
            }
        }
    }
}
