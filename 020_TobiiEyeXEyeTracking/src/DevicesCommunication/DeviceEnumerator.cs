/*
 * Discovers eye trackers, keeps one record per tracker URL, and reports the usable trackers to
 * subscribers after every refresh. USB changes, a server device state of ApplicationReady and
 * tracker availability transitions all lead to the private Refresh. Refresh cancels any running
 * refresh and starts a single background task. That task holds _updateLock while Update polls the
 * stream-engine tracker list, marks missing trackers as unplugged, connects to new or reconnected
 * ones through AddOrUpdateTrackerContext, and finally raises DeviceAvailabilityChanged. Start must
 * run before the public Refresh or RequestRefresh, which throw otherwise, and Stop cancels and
 * waits for any refresh in flight.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    /// <summary>
    /// Threading.
    /// This class will potentially use several separate threads at once. The (scarce) public API
    /// must be thread-safe.
    /// </summary>
    [Export(typeof(IDeviceEnumerator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeviceEnumerator : IDeviceEnumerator, IDisposable
    {
        /// <summary>
        /// Default upper bound, 10 000 ms, on how long one refresh keeps polling the tracker list
        /// while waiting for the change it expects.
        /// </summary>
        public const int DefaultTimeoutMs = 10 * 1000;

        /// <summary>
        /// Marker stored as a tracker's firmware version when the tracker was found in
        /// firmware-upgrade state; AddOrUpdateTrackerContext compares against it to notice when a
        /// device has left that state.
        /// </summary>
        private const string Bootloader = "BOOTLOADER";
        /// <summary>
        /// Selects what QueryConnectedDevices waits for: Update stops as soon as any tracker is
        /// listed, while PollForChange waits until the listed count differs from the count seen by
        /// the previous refresh.
        /// </summary>
        private enum DeviceEnumeratorRefreshPolicy
        {
            Update,
            PollForChange
        }

        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _stateComponentManager;
        private readonly IStreamEngineEyeTrackerFactory _streamEngineEyeTrackerFactory;
        private readonly ITrackerFactory<IConfigurableEyeTracker> _configurableEyeTrackerFactory;
        private readonly IUsbDeviceWatcher _usbDeviceWatcher;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly ILastConnectedTrackerManager _lastConnectedTrackerManager;
        private readonly ITetServerStatusProvider _tetServerStatusProvider;
        private readonly ITrackerComponentFactory _trackerComponentFactory;
        /// <summary>
        /// Passed to QueryConnectedDevices as its polling deadline on every refresh.
        /// </summary>
        private readonly int _pollTimoutMs;

        /// <summary>
        /// Tracker count seen by the last refresh. Start resets it to zero so the first non-empty
        /// list counts as a change, and PollForChange refreshes compare against it.
        /// </summary>
        private int _previousConnectedDeviceCount;
        /// <summary>
        /// Makes Start and Stop report false when repeated and gates the public refresh methods; it
        /// is set only after the initial refresh finishes.
        /// </summary>
        private bool _running;

        // List of trackers that are updated when the enumerator is refreshed
        private sealed class TrackerContext
        {
            public readonly ITrackerComponent TrackerComponent;
            public readonly TrackerDeviceStateComponent TrackerDeviceStateComponent;

            public TrackerContext(TrackerDeviceStateComponent trackerDeviceStateComponent, ITrackerComponent trackerComponent)
            {
                TrackerDeviceStateComponent = trackerDeviceStateComponent;
                TrackerComponent = trackerComponent;
                TransitionToAvailable = false;
            }

            /// <summary>
            /// Set by TrackerAvailabilityChanged when the component reports Available; the next
            /// Update reconnects to the device and clears it again.
            /// </summary>
            public bool TransitionToAvailable { get; internal set; }
        }
        /// <summary>
        /// Keyed by sanitized tracker URL. Entries are added by GetOrCreateTrackerContext and never
        /// removed here, so a disconnected tracker keeps its record and its id.
        /// </summary>
        private readonly Dictionary<string, TrackerContext> _trackers = new Dictionary<string, TrackerContext>();
        /// <summary>
        /// Held by the refresh task for the whole of Update, so only one Update touches _trackers
        /// at a time; it is also the monitor that CancelPendingRefreshTask pulses to wake the
        /// polling wait.
        /// </summary>
        private readonly object _updateLock = new object();
        /// <summary>
        /// Serializes the private Refresh so that checking, cancelling and replacing _updateTask
        /// and its token happen as one step.
        /// </summary>
        private readonly object _taskLock = new object();
        /// <summary>
        /// Replaced with a fresh source for each refresh task; Update and QueryConnectedDevices
        /// read it through the field to see whether their refresh was cancelled.
        /// </summary>
        private CancellationTokenSource _updateCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Policy for the current refresh. The task reads this field when it calls Update; it is
        /// not captured when the task is queued.
        /// </summary>
        private DeviceEnumeratorRefreshPolicy _deviceEnumeratorRefreshPolicy;
        /// <summary>
        /// Last started refresh task, used to tell whether a refresh is still pending and to wait
        /// for it on cancel.
        /// </summary>
        private Task _updateTask;

        /// <summary>
        /// Composition entry point; it passes null for the USB watcher so the other constructor
        /// creates the default Win32 one.
        /// </summary>
        [ImportingConstructor]
        public DeviceEnumerator([Import] IStateManager stateManager,
                                [Import] IStateComponentManager stateComponentManager,
                                [Import] IConfigurationProvider configurationProvider,
                                [Import] IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory,
                                [Import] IConfigurableEyeTrackerFactory configurableEyeTrackerFactory,
                                [Import] ILastConnectedTrackerManager lastConnectedTrackerManager,
                                [Import] ITetServerStatusProvider tetServerStatusProvider,
                                [Import] ITrackerComponentFactory trackerComponentFactory)
            : this(stateManager, stateComponentManager, configurationProvider, streamEngineEyeTrackerFactory,
                   configurableEyeTrackerFactory, null, lastConnectedTrackerManager, tetServerStatusProvider,
                   trackerComponentFactory)
        {
        }

        /// <param name="configurationProvider"> The configuration provider.</param>
        /// <param name="streamEngineEyeTrackerFactory">A factory handling discovery of trackers(device connect/disconnect notifications)</param>
        /// <param name="configurableEyeTrackerFactory">A factory providing communication with trackers(getting specific tracker states)</param>
        /// <param name="lastConnectedTrackerManager"> Provides information of what tracker was last connected.</param>
        /// <param name="trackerComponentFactory"> Factory for creating ITrackerComponents from device index.</param>
        /// <param name="pollTimeoutMs">Define the duration of waiting between two poll for devices (optional).</param>
        public DeviceEnumerator(IStateManager stateManager,
                                IStateComponentManager stateComponentManager,
                                IConfigurationProvider configurationProvider,
                                IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory,
                                ITrackerFactory<IConfigurableEyeTracker> configurableEyeTrackerFactory,
                                IUsbDeviceWatcher usbDeviceWatcher,
                                ILastConnectedTrackerManager lastConnectedTrackerManager,
                                ITetServerStatusProvider tetServerStatusProvider,
                                ITrackerComponentFactory trackerComponentFactory,
                                int pollTimeoutMs = DefaultTimeoutMs)
        {
            // Each of the checked collaborators is used either at Start or during a refresh, so a
            // null one is rejected here rather than failing later on a background thread.
            if (stateManager == null)
            {
                throw new ArgumentNullException("stateManager", "stateManager cannot be null");
            }
            if (stateComponentManager == null)
            {
                throw new ArgumentNullException("stateComponentManager", "stateComponentManager cannot be null");
            }
            if (streamEngineEyeTrackerFactory == null)
            {
                throw new ArgumentNullException("streamEngineEyeTrackerFactory", "eyeTrackerFactory cannot be null");
            }
            if (configurableEyeTrackerFactory == null)
            {
                throw new ArgumentNullException("configurableEyeTrackerFactory", "configurableEyeTrackerFactory cannot be null");
            }
            if (lastConnectedTrackerManager == null)
            {
                throw new ArgumentNullException("lastConnectedTrackerManager", "lastConnectedTrackerManager cannot be null");
            }
            if (trackerComponentFactory == null)
            {
                throw new ArgumentNullException("trackerComponentFactory", "trackerComponentFactory cannot be null");
            }

            _stateManager = stateManager;
            _stateComponentManager = stateComponentManager;
            _streamEngineEyeTrackerFactory = streamEngineEyeTrackerFactory;
            _configurableEyeTrackerFactory = configurableEyeTrackerFactory;
            _configurationProvider = configurationProvider;
            _lastConnectedTrackerManager = lastConnectedTrackerManager;
            _trackerComponentFactory = trackerComponentFactory;
            _pollTimoutMs = pollTimeoutMs;

            // A null watcher, as passed by the composition constructor, is replaced by the default
            // Win32 USB watcher.
            if (usbDeviceWatcher == null)
            {
                usbDeviceWatcher = CreateUsbTrackerFinder();
            }
            _usbDeviceWatcher = usbDeviceWatcher;

            _tetServerStatusProvider = tetServerStatusProvider;
        }

        /// <summary>
        /// Raised at the end of every completed Update on the refresh task's thread, carrying the
        /// usable trackers and the last connected tracker URL; it is raised even when nothing
        /// changed.
        /// </summary>
        public event EventHandler<DeviceChangeEventArgs> DeviceAvailabilityChanged;

        // Implementation of IDeviceEnumerator

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs powerModeChangedEventArgs)
        {
            this.LogDebug("ENUMERATOR Power mode changed: " + powerModeChangedEventArgs.Mode);
            // Only the Background mode refreshes the last-connected timestamp; every other mode is
            // just logged.
            if (powerModeChangedEventArgs.Mode == PowerModes.Background)
            {
                _lastConnectedTrackerManager.RefreshLastConnectedEyeTrackerTimestamp();
            }
        }

        private void OnDeviceStateChanged(object sender, DeviceState state)
        {
            // Any other server device state is ignored; ApplicationReady triggers a refresh that
            // waits for the tracker count to change.
            if (state == DeviceState.ApplicationReady)
            {
                Refresh(DeviceEnumeratorRefreshPolicy.PollForChange);
            }
        }

        private void OnUsbDevicesChanged(object sender, EventArgs e)
        {
            this.LogInfo("ENUMERATOR USB device change (connect/disconnect) detected -> " +
                                "Requesting refresh polling for change");
            // PollForChange makes the refresh keep polling until the listed tracker count differs
            // from the last one or the timeout passes, instead of returning on the first non-empty
            // list.
            Refresh(DeviceEnumeratorRefreshPolicy.PollForChange);
        }

        public bool Start()
        {
            // A second Start does nothing and reports false.
            if (_running)
            {
                return false;
            }

            this.LogInfo("ENUMERATOR Starting and requesting initial device list refresh");

            // Zero makes any tracker found by the initial refresh count as a change.
            _previousConnectedDeviceCount = 0;

            _lastConnectedTrackerManager.RefreshLastConnectedEyeTrackerTimestamp();

            // Each handler is attached before its source is started, so events raised during that
            // start reach this class.
            _usbDeviceWatcher.UsbDevicesChanged += OnUsbDevicesChanged;
            _usbDeviceWatcher.Start();

            _configurationProvider.PowerModeChanged += OnPowerModeChanged;

            _tetServerStatusProvider.DeviceStateChanged += OnDeviceStateChanged;
            _tetServerStatusProvider.Start();
            
            // Blocks the caller until the initial enumeration ends, which takes up to the poll
            // timeout (10 s by default) when no tracker is attached. The private overload is used
            // because the public Refresh rejects calls while _running is still false. An exception
            // rethrown by the task surfaces here through Wait.
            Refresh(DeviceEnumeratorRefreshPolicy.Update).Wait();

            // Set only after the first refresh, so callers of Refresh and RequestRefresh never see
            // a started enumerator that lacks an initial device list.
            _running = true;

            return true;
        }

        public bool Stop()
        {
            // Stopping an enumerator that is not running does nothing and reports false.
            if (!_running)
            {
                return false;
            }

            // Event sources are detached first so they stop requesting refreshes while the pending
            // one is being cancelled.
            _tetServerStatusProvider.DeviceStateChanged -= OnDeviceStateChanged;

            _configurationProvider.PowerModeChanged -= OnPowerModeChanged;

            _usbDeviceWatcher.Stop();
            _usbDeviceWatcher.UsbDevicesChanged -= OnUsbDevicesChanged;

            // Cancels and waits for an in-flight refresh, so Stop returns only after that
            // background task has ended.
            if (HasPendingRefreshTask())
            {
                CancelPendingRefreshTask();
            }

            _running = false;

            this.LogInfo("ENUMERATOR Stopped");

            return true;
        }

        /// <returns>The task performing the refresh.</returns>
        /// <exception cref="System.ApplicationException">Thrown if the service has been stopped.</exception>
        public Task Refresh()
        {
            // The private overload cancels any pending refresh and starts a new one with the
            // Update policy, subject to the policy merge done there.
            if (!_running)
            {
                throw new ApplicationException("DeviceEnumerator not started");
            }
            return Refresh(DeviceEnumeratorRefreshPolicy.Update);
        }

        /// <exception cref="System.ApplicationException">Thrown if the service has been stopped.</exception>
        public void RequestRefresh()
        {
            if (!_running)
            {
                throw new ApplicationException("DeviceEnumerator not started");
            }
            // Unlike Refresh, this leaves a pending refresh running and returns without starting
            // another; the task is not handed back to the caller.
            Refresh(DeviceEnumeratorRefreshPolicy.Update, false);
        }

        public void Dispose()
        {
            // Works on an enumerator that was never started, since Stop then just returns false.
            // Clearing the event drops every subscriber.
            Stop();
            DeviceAvailabilityChanged = null;
        }

        /// <summary>
        /// Geta a list of all connected devices, regardless of readiness.
        /// </summary>
        /// <returns>A list.</returns>
        private List<ITrackerComponent> GetConnectedDevices()
        {
            // Called at the end of Update while _updateLock is held. A tracker is reported only if
            // its component is resolved, its device state says plugged in, and its availability is
            // not Unavailable.
            var devices = new List<ITrackerComponent>(_trackers.Count);
            foreach (var tracker in _trackers.Values)
            {
                if (tracker.TrackerComponent.IsResolved && tracker.TrackerDeviceStateComponent.IsTrackerPluggedIn &&
                    tracker.TrackerComponent.Availability != StateComponents.AvailabilityStatus.Unavailable)
                {
                    devices.Add(tracker.TrackerComponent);
                }
            }

            return devices;
        }

        /// <returns>True if there is a pending refresh task.</returns>
        private bool HasPendingRefreshTask()
        {
            // Pending means a task exists and has neither been cancelled nor finished. IsCompleted
            // is also true for a faulted task, so a failed refresh never counts as pending.
            return (_updateCancellationToken != null &&
                    _updateTask != null &&
                    !_updateTask.IsCanceled &&
                    !_updateTask.IsCompleted);
        }

        private void CancelPendingRefreshTask()
        {
            this.LogDebug("ENUMERATOR Canceling pending refresh");
            // Flags the token that Update and QueryConnectedDevices check between steps.
            _updateCancellationToken.Cancel();

            // Cancel alone does not wake a task parked in Monitor.Wait, so the pulse makes that
            // wait return true, which QueryConnectedDevices treats as cancellation. Taking the
            // lock waits until the task either enters Monitor.Wait, which releases it, or leaves
            // Update.
            lock (_updateLock)
            {
                Monitor.Pulse(_updateLock);
            }

            try
            {
                // Lets the caller continue only after the old refresh has stopped; failures
                // surfaced by this wait are caught below and never rethrown.
                _updateTask.Wait();
            }
            catch (OperationCanceledException)
            {
                /* expected */
            }
            catch (Exception e)
            {
                this.LogWarning("ENUMERATOR A non-fatal exception occurred while cancelling " +
                                                "pending refresh task: " + e.Message);
            }
        }
        
        /// <returns>The task performing the refresh or null if a refresh is already pending and cancelPending is false.</returns>
        private Task Refresh(DeviceEnumeratorRefreshPolicy deviceEnumeratorRefreshPolicy, bool cancelPending = true)
        {
            // All refresh requests pass through here under _taskLock, so at most one refresh task
            // is pending at a time.
            lock (_taskLock)
            {
                if (HasPendingRefreshTask())
                {
                    // With cancelPending set, the old task is cancelled and awaited before its
                    // replacement starts; without it, the pending refresh is kept and null is
                    // returned.
                    if (cancelPending)
                    {
                        CancelPendingRefreshTask();

                        // A pending PollForChange is never downgraded, because only a stored
                        // Update policy is replaced. Example: PollForChange pending plus a new
                        // Update request restarts as PollForChange; Update pending plus a new
                        // PollForChange request also restarts as PollForChange.
                        if (_deviceEnumeratorRefreshPolicy == DeviceEnumeratorRefreshPolicy.Update)
                        {
                            _deviceEnumeratorRefreshPolicy = deviceEnumeratorRefreshPolicy;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // No refresh is in flight, so the requested policy is used as given.
                    _deviceEnumeratorRefreshPolicy = deviceEnumeratorRefreshPolicy;
                }

                // A fresh source per task, because a cancelled source cannot be reset.
                _updateCancellationToken = new CancellationTokenSource();
                // LongRunning because the task may block in QueryConnectedDevices for the whole
                // poll timeout. If the token is cancelled before the task starts, the delegate
                // never runs.
                _updateTask = Task.Factory.StartNew(() =>
                {
                    // Holding _updateLock for the whole of Update is required by the Monitor.Wait
                    // in QueryConnectedDevices, and it keeps two Update calls from interleaving.
                    lock (_updateLock)
                    {
                        // An OperationCanceledException from Update ends the task as completed,
                        // not as cancelled or faulted. Any other exception is logged and rethrown,
                        // which leaves the task faulted.
                        try
                        {
                            Update(_deviceEnumeratorRefreshPolicy);
                        }
                        catch (OperationCanceledException)
                        {
                            // Ignore; expected.
                            return;
                        }
                        catch (Exception exception)
                        {
                            // Swallowing here causes a hang, possibly because of the pulse in dispose.
                            // Don't.
                            this.LogWarning("An error occurred while enumerating devices: " + exception.Message);
                            throw;
                        }
                    }
                }, _updateCancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);

                // Returned for callers such as Start that wait on the refresh.
                return _updateTask;
            }
        }

        /// <summary>
        /// Runs one refresh on the task thread under _updateLock. It fetches the tracker list,
        /// marks vanished trackers unplugged, reconnects trackers flagged TransitionToAvailable,
        /// connects new or re-plugged URLs, then publishes the result. hasChange only decides
        /// whether the no-change message is logged; the event is raised either way.
        /// </summary>
        private void Update(DeviceEnumeratorRefreshPolicy deviceEnumeratorRefreshPolicy)
        {
            this.LogDebug("ENUMERATOR Refresh started with refresh policy: " + deviceEnumeratorRefreshPolicy);

            bool hasChange = false;
            // The Update policy passes -1, so polling stops at the first non-empty list;
            // PollForChange passes the last count, so polling stops only when the count changes.
            // Example: with a last count of 1, plugging in a second tracker returns as soon as two
            // URLs are listed.
            List<string> connectedDevices = QueryConnectedDevices(deviceEnumeratorRefreshPolicy == DeviceEnumeratorRefreshPolicy.Update ?
                                                                  -1 : _previousConnectedDeviceCount, _pollTimoutMs);
            // Checked right after the possibly long poll so that a superseded refresh does not go
            // on to change tracker state.
            if (_updateCancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }

            // Only the count is compared here. Swapping one tracker for another keeps the count;
            // the URL checks below catch that case.
            if (connectedDevices.Count != _previousConnectedDeviceCount)
            {
                hasChange = true;
                _previousConnectedDeviceCount = connectedDevices.Count;
            }

            _trackers.Values.Where(context => !connectedDevices.Contains(context.TrackerDeviceStateComponent.Url))
                            .ForEach(tracker =>
                            {
                                // Any known URL missing from the list is marked unplugged, even
                                // one already marked, and counts as a change.
                                hasChange = true;
                                tracker.TrackerDeviceStateComponent.IsTrackerPluggedIn = false;
                            });

            // Newly connected trackers are paused only when the pause/resume feature is on and eye
            // tracking is globally off. The fallbacks are false and true, so nothing is paused
            // when the settings are missing.
            bool shouldPauseRecentlyConnectedTracker = _stateManager.GetStateValueOrFallback("features.pauseresumetracker.enabled", false) &&
                                                       /* Pause only if gaze output is disabled */
                                                       !_stateManager.GetStateValueOrFallback("global.eyeTrackingEnabled", true);

            // Update devices for which the ITrackerComponent has invalidated its ResolveDependencies
            // since last time. This will occur either if there are cached errors in the TrackerComponent
            // that need to be be cleared or if the device was disconnected and reconnected.
            _trackers.Where(context => context.Value.TransitionToAvailable)
                            .ForEach(context =>
                            {
                                this.LogDebug("ENUMERATOR Updating device state for invalidated device: Id=" +
                                                                context.Value.TrackerComponent.Id);
                                // Checked before each tracker because every connection attempt can
                                // be slow; throwing here ends the whole refresh.
                                if (_updateCancellationToken.IsCancellationRequested)
                                {
                                    throw new OperationCanceledException();
                                }
                bool trackerDeviceStateChanged;
                bool connectionSuccess;
                // The key already exists, so the existing context is reused. The URL comes from
                // the component's Uri, not from the current list.
                var trackerContext = AddOrUpdateTrackerContext(context.Value.TrackerComponent.Uri.OriginalString, shouldPauseRecentlyConnectedTracker, out trackerDeviceStateChanged, out connectionSuccess);
                if (!connectionSuccess)
                {
                    // A failed reconnect hides the tracker from GetConnectedDevices. Because the
                    // tracker is now unplugged, the URL loop below tries it again if it is still
                    // listed.
                    trackerContext.TrackerDeviceStateComponent.IsTrackerPluggedIn = false;
                }
                hasChange = true;

                // Cleared whether or not the reconnect succeeded, so the tracker is reprocessed
                // only after another Available transition.
                trackerContext.TransitionToAvailable = false;
                this.LogDebug("ENUMERATOR DONE Updating device state for invalidated device: Id=" + context.Value.TrackerComponent.Id);
            });

            string lastConnectedTrackerUrl = null;
            // Only URLs with no record, or with a record marked unplugged, are connected to;
            // trackers already plugged in are not queried again.
            connectedDevices.Where(uri => !_trackers.ContainsKey(uri) || !_trackers[uri].TrackerDeviceStateComponent.IsTrackerPluggedIn)
                            .ForEach(uri =>
                            {
                                this.LogDebug("ENUMERATOR Updating device state for recently connected device");
                                if (_updateCancellationToken.IsCancellationRequested)
                                {
                                    throw new OperationCanceledException();
                                }

                                bool trackerDeviceStateChanged;
                                bool connectionSuccess;
                                // On the first sighting of a URL this creates the context and
                                // registers its state component.
                                TrackerContext trackerContext = AddOrUpdateTrackerContext(uri, shouldPauseRecentlyConnectedTracker, out trackerDeviceStateChanged, out connectionSuccess);
                                if (!connectionSuccess)
                                {   // Can't connect -> Don't expose device.
                                    // The context stays in _trackers, so the next refresh tries
                                    // this URL again while it is listed.
                                    trackerContext.TrackerDeviceStateComponent.IsTrackerPluggedIn = false;
                                    hasChange = true;
                                    return;
                                }

                                // When the device state reports no change, reconnecting a known
                                // tracker does not count as a change.
                                hasChange |= trackerDeviceStateChanged;

                                EyeTrackerIntegrationType trackerIntegration = trackerContext.TrackerDeviceStateComponent.IntegrationType;
                                // Only Fovio and Integrated trackers become the last connected
                                // tracker; when several connect in one refresh, the last one in
                                // the list wins. A tracker in bootloader mode is recorded as
                                // Integrated, so it qualifies too.
                                if (trackerIntegration == EyeTrackerIntegrationType.Fovio ||
                                    trackerIntegration == EyeTrackerIntegrationType.Integrated)
                                {
                                    lastConnectedTrackerUrl = uri;
                                }
                            });

            // A newly connected qualifying tracker is stored. Otherwise the stored URL is read
            // back, so the event carries the last known value.
            if (lastConnectedTrackerUrl != null)
            {
                hasChange = true;
                _lastConnectedTrackerManager.SetLastConnectedEyeTracker(lastConnectedTrackerUrl);
            }
            else
            {
                lastConnectedTrackerUrl = _lastConnectedTrackerManager.GetLastConnectedTrackerUrl();
            }

            // Logged on every refresh, whether or not anything changed.
            LogDeviceInformation();

            if (!hasChange)
            {
                this.LogDebug("ENUMERATOR No change to devices or device states");
            }

            // The event gets a new list each time, filtered by GetConnectedDevices.
            List<ITrackerComponent> availableDevices = GetConnectedDevices();
            this.LogDebug($"ENUMERATOR Raising device change event (availableDeviceCount={availableDevices.Count})");
            DeviceAvailabilityChanged.RaiseSafe(this, new DeviceChangeEventArgs(availableDevices, lastConnectedTrackerUrl));
        }

        /// <summary>
        /// Polls ListEyeTrackers about every 200 ms until the stop condition is met or the deadline
        /// passes, then returns the last list with each URL sanitized. A negative
        /// previousConnectedDeviceCount means return on any tracker; zero or more means return when
        /// the count differs. Example: previous count 0, timeout 10 000 ms and no tracker plugged
        /// in gives at most about 50 polls, then the empty list is returned after the timeout is
        /// logged.
        /// </summary>
        private List<string> QueryConnectedDevices(int previousConnectedDeviceCount, int timeoutMs)
        {
            List<string> connectedDevices;

            var startSeekingTimestamp = DateTime.Now;
            DateTime stopSeekingTimestamp = startSeekingTimestamp.AddMilliseconds(timeoutMs);
            // A do-while, so the list is fetched at least once even when the timeout is zero or
            // negative.
            do
            {
                connectedDevices = _streamEngineEyeTrackerFactory.ListEyeTrackers();

                if ((previousConnectedDeviceCount < 0 && connectedDevices.Count > 0) ||
                    ((previousConnectedDeviceCount >= 0) &&
                     (previousConnectedDeviceCount != connectedDevices.Count)))
                {
                    break;
                }

                // Monitor.Wait releases _updateLock for up to 200 ms and requires the caller to
                // hold it. It returns true only when CancelPendingRefreshTask pulses, so either a
                // pulse or a flagged token ends the poll as cancelled.
                if (_updateCancellationToken.IsCancellationRequested || Monitor.Wait(_updateLock, 200))
                {
                    throw new OperationCanceledException("Cancelled in connection loop");
                }
            }
            while (DateTime.Now < stopSeekingTimestamp);

            var elapsedTime = DateTime.Now - startSeekingTimestamp;
            // Elapsed time decides which message is logged; an early break normally happens before
            // the deadline.
            if (elapsedTime.TotalMilliseconds > timeoutMs)
            {
                this.LogInfo("ENUMERATOR - Timeout (" + timeoutMs + " ms) while waiting for trackers enumerated by lower layers to change");
            }
            else
            {
                this.LogInfo("ENUMERATOR - Tracker device change detected in " + elapsedTime.TotalMilliseconds +
                                                " ms: " + connectedDevices.Count + " connected device(s)");
            }

            // Sanitized after the wait, so the URL comparisons in Update and the keys of _trackers
            // use the sanitized form, while the loop above only compared counts.
            for (int i = 0; i < connectedDevices.Count; i++)
            {
                connectedDevices[i] = InternalApiHelper.SanitizeUrl(connectedDevices[i]);
            }

            return connectedDevices;
        }

        /// <summary>
        /// Connects to the tracker at url, refreshes its device state and resolves its component.
        /// On any exception, including a malformed url, a failed connect or a failed state read,
        /// both success and hasChange are false. The context is still returned, and created if new.
        /// </summary>
        private TrackerContext AddOrUpdateTrackerContext(string url, bool shouldPauseRecentlyConnectedTracker, out bool hasChange, out bool success)
        {
            TrackerContext trackerContext;
            // isUnknown is true when this call created the context.
            bool isUnknown = GetOrCreateTrackerContext(url, out trackerContext);

            try
            {
                // The connection object lives only for this call and is disposed at the end of the
                // using block, after the optional pause.
                using (IConfigurableEyeTracker tracker = _configurableEyeTrackerFactory.Create(new Uri(url)))
                {
                    EyeXInternalErrorCode connectError = tracker.Connect();
                    // A failed connect is not fatal yet, because TryUpdateDeviceStateFromTracker
                    // can still describe a tracker in firmware-upgrade state.
                    bool isConnected = connectError == EyeXInternalErrorCode.NoError;
                    // Read before the state update, so it reflects the firmware version stored by
                    // the previous refresh.
                    bool wasInBootloader = string.Equals(trackerContext.TrackerDeviceStateComponent.FirmwareVersion, Bootloader);
                    success = TryUpdateDeviceStateFromTracker(trackerContext.TrackerDeviceStateComponent, tracker, isConnected, out hasChange);
                    if (!success)
                    {
                        // Thrown only to reach the catch below, which reports the failure through
                        // success and hasChange.
                        throw new EyeXInternalException("ENUMERATOR Connection to device failed with error code: " + connectError, connectError);
                    }

                    // A resolved tracker whose stored firmware version was the bootloader marker and
                    // now is not is unresolved and re-resolved. Its AvailabilityUpdated handler is detached
                    // first and reattached below, so it is never subscribed twice.
                    bool repair = trackerContext.TrackerComponent.IsResolved && wasInBootloader &&
                                  !string.Equals(trackerContext.TrackerDeviceStateComponent.FirmwareVersion, Bootloader);

                    if (repair)
                    {
                        trackerContext.TrackerComponent.AvailabilityUpdated -= TrackerAvailabilityChanged;
                        trackerContext.TrackerComponent.UnResolve();
                    }

                    // A failed resolve is only logged. The tracker stays in _trackers, and
                    // GetConnectedDevices leaves it out while it is unresolved.
                    if (!trackerContext.TrackerComponent.ResolveDependencies())
                    {
                        this.LogDebug("ENUMERATOR Unable to resolve tracker device: " + trackerContext.TrackerComponent.GetFirstResolveError());
                    }

                    // A new context gets its AvailabilityUpdated handler here, after its first
                    // ResolveDependencies call.
                    if (isUnknown || repair)
                    {
                        trackerContext.TrackerComponent.AvailabilityUpdated += TrackerAvailabilityChanged;
                    }

                    // The subplatform type is recorded in statistics once per URL, on first sight,
                    // and only when it is non-empty.
                    if (isUnknown)
                    {
                        string subPlatformType = trackerContext.TrackerDeviceStateComponent.SubplatformType;
                        if (!string.IsNullOrEmpty(subPlatformType))
                        {
                            StatisticRecorder.Record("usb.device.subplatformtype", subPlatformType);
                        }
                    }

                    // Paused while the connection is still open; a pause error code is only logged
                    // and does not fail the call.
                    if (shouldPauseRecentlyConnectedTracker)
                    {
                        EyeXInternalErrorCode pauseError = tracker.Pause();
                        if (pauseError != EyeXInternalErrorCode.NoError)
                        {
                            this.LogWarning("Failed to pause tracker, error code " + pauseError);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Resets both outputs, so a failure after the state was updated still reports no
                // change.
                hasChange = false;
                success = false;
                this.LogWarning("Error while connecting to tracker on url '" + url + "' using lower layers: " + e.Message);
            }


            return trackerContext;
        }

        /// <summary>
        /// Returns true only when it created a new context. Ids follow insertion order: 0 for the
        /// first URL, 1 for the second, and so on. Because nothing here removes entries, each id
        /// stays unique.
        /// </summary>
        private bool GetOrCreateTrackerContext(string url, out TrackerContext trackerContext)
        {
            if (_trackers.TryGetValue(url, out trackerContext))
            {
                return false;
            }

            int id = _trackers.Count;
            var trackerDeviceStateComponent = new TrackerDeviceStateComponent(_stateManager, id, url);
            // The device state component is registered with the state component manager before the
            // tracker component is created from the same id.
            _stateComponentManager.RegisterProviderComponent(trackerDeviceStateComponent);

            ITrackerComponent trackerComponent = _trackerComponentFactory.Create(id);

            trackerContext = new TrackerContext(trackerDeviceStateComponent, trackerComponent);
            _trackers.Add(trackerDeviceStateComponent.Url, trackerContext);

            return true;
        }

        /// <summary>
        /// Entry point for when a given tracker transitions into the Available state
        /// </summary>
        private void TrackerAvailabilityChanged(ITrackerComponent trackerComponent, StateComponents.AvailabilityStatus status)
        {
            // Only a transition to Available matters. The flag makes the next Update reconnect to
            // this tracker, and the public Refresh cancels any pending refresh and starts an
            // Update-policy one, unless the policy merge keeps PollForChange.
            if (status == StateComponents.AvailabilityStatus.Available)
            {
                // The indexer expects the component's Uri string to match an existing _trackers
                // key.
                _trackers[trackerComponent.Uri.OriginalString].TransitionToAvailable = true;
                Refresh();
            }
        }

        /// <summary>
        /// Fills the device state in one of three ways. A connected tracker reports its real device
        /// info. An unconnected tracker in firmware-upgrade state gets the bootloader placeholder
        /// and still counts as success. Any other unconnected tracker fails, and any exception
        /// while reading also returns false with no change.
        /// </summary>
        private bool TryUpdateDeviceStateFromTracker(TrackerDeviceStateComponent trackerDeviceStateComponent, IConfigurableEyeTracker tracker, bool connectionSuccess, out bool trackerDeviceStateChanged)
        {
            try
            {
                // Read before the connection check because the bootloader placeholder needs it
                // too; an exception here fails the whole update.
                string platformType = tracker.GetPlatformType();
                if (!connectionSuccess && CheckInBootloaderMode(tracker))
                {
                    trackerDeviceStateChanged = UpdateTrackerDeviceComponentForBootloaderMode(trackerDeviceStateComponent, platformType);
                }
                else if (connectionSuccess)
                {
                    DeviceInfo info = tracker.EyeTracker.GetDeviceInfo();
                    bool isXConfigWritable = tracker.IsXConfigWritable;
                    var integrationType = tracker.IntegrationType;
                    string subplatformType = tracker.SubplatformType;
                    var supportedStreamTypes = tracker.GetSupportedStreamTypes();
                    var displayArea = tracker.GetDisplayArea();
                    // The return value is passed back as trackerDeviceStateChanged, which Update
                    // uses to decide whether reconnecting a known tracker counts as a change.
                    trackerDeviceStateChanged = trackerDeviceStateComponent.UpdateDeviceState(info.SerialNumber, supportedStreamTypes,
                                                                                              integrationType, info.FirmwareVersion,
                                                                                              info.Generation, info.Model, isXConfigWritable,
                                                                                              platformType, subplatformType,
                                                                                              connected: true, displayArea: displayArea);
                }
                else
                {
                    this.LogWarning("Error while retrieving information from tracker: No connection.");
                    trackerDeviceStateChanged = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                this.LogWarning("Error while retrieving information from tracker: " + e.Message);
                trackerDeviceStateChanged = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Firmware-upgrade-ready is the only device state treated as bootloader mode.
        /// </summary>
        private static bool CheckInBootloaderMode(IConfigurableEyeTracker tracker)
        {
            DeviceState deviceState = tracker.GetDeviceState();
            return (deviceState == DeviceState.FwUpgradeReady);
        }

        /// <summary>
        /// Records a fixed placeholder: no serial, model or subplatform, no stream types, an empty
        /// display area, Integrated type, Is4 generation, writable config, and the Bootloader
        /// marker as firmware version, which AddOrUpdateTrackerContext later compares against.
        /// </summary>
        private static bool UpdateTrackerDeviceComponentForBootloaderMode(TrackerDeviceStateComponent trackerDeviceStateComponent, string platformType)
        {
            return trackerDeviceStateComponent.UpdateDeviceState(String.Empty, null, EyeTrackerIntegrationType.Integrated, Bootloader,
                                                                 Generation.Is4, string.Empty, true, platformType,
                                                                 string.Empty, connected: true,
                                                                 displayArea: Parallelogram3.Empty);
        }

        /// <summary>
        /// Default watcher, used when none is supplied to the constructor.
        /// </summary>
        private IUsbDeviceWatcher CreateUsbTrackerFinder()
        {
            return new Win32UsbDeviceWatcher();
        }

        /// <summary>
        /// Builds one debug entry with a line per known tracker, highest id first, including
        /// trackers that are unplugged.
        /// </summary>
        private void LogDeviceInformation()
        {
            var trackers = new List<TrackerContext>(_trackers.Values);
            // Sorts by descending id; ids are small non-negative counts, so the subtraction cannot
            // overflow.
            trackers.Sort((a, b) => b.TrackerDeviceStateComponent.Id - a.TrackerDeviceStateComponent.Id);

            var sb = new StringBuilder("### ENUMERATOR Current device information: ");
            if (trackers.IsEmpty())
            {
                sb.Append("<No devices found>");
            }

            foreach (TrackerContext ctx in trackers)
            {
                sb.AppendLine();
                TrackerDeviceStateComponent component = ctx.TrackerDeviceStateComponent;
                ITrackerComponent trackerComponent = ctx.TrackerComponent;
                // If a getter throws partway, the text already appended for that tracker stays and
                // the fallback entry follows it, so one failing tracker does not stop the others
                // from being logged.
                try
                {
                    // Only three corners of the display area are logged, each rounded to two
                    // decimals with midpoints rounded away from zero.
                    sb.Append("### [")
                      .Append("id=").Append(component.Id).Append(", ")
                      .Append("generation=").Append(component.Generation).Append(", ")
                      .Append("model=").Append(component.Model).Append(", ")
                      .Append("firmwareVersion=").Append(component.FirmwareVersion).Append(", ")
                      .Append("availability=").Append(trackerComponent.Availability).Append(", ")
                      .Append("isPluggedIn=").Append(trackerComponent.IsPluggedIn).Append(", ")
                      .Append("isResolved=").Append(trackerComponent.IsResolved).Append(", ")
                      .Append("isValid=").Append(trackerComponent.IsValid).Append(", ")
                      .Append("validationErrors=").Append("{").Append(string.Join(",", trackerComponent.GetValidationErrors().ToArray())).Append("}, ")
                      .Append("integrationType=").Append(component.IntegrationType).Append(", ")
                      .Append("supportedStreamTypes={").Append(string.Join(",", trackerComponent.SupportedStreamTypes.ToArray())).Append("}, ")
                      .Append("hasWritableDisplayArea=").Append(component.IsXConfigWritable).Append(", ")
                      .Append("displayArea={topLeft=").Append(Round(component.BuiltInDisplayArea.TopLeft, 2, MidpointRounding.AwayFromZero))
                      .Append(", topRight=").Append(Round(component.BuiltInDisplayArea.TopRight, 2, MidpointRounding.AwayFromZero))
                      .Append(", bottomLeft=").Append(Round(component.BuiltInDisplayArea.BottomLeft, 2, MidpointRounding.AwayFromZero)).Append("}, ")
                      .Append("lastUpdated=").Append(component.LastUpdateDateTime).Append("]");
                }
                catch (Exception e)
                {
                    sb.Append("### [")
                      .Append("id=").Append(component.Id).Append(", ")
                      .Append("Problem while retrieving logging information (non-fatal): " + e.Message)
                      .AppendLine("]");
                }
            }

            // Everything is written as a single debug message, so the lines for all trackers stay
            // together.
            this.LogDebug(sb.ToString());
        }

        /// <summary>
        /// Rounds each component separately with Math.Round. Example: (0.125, -0.125, 1.004) with
        /// two places and AwayFromZero gives (0.13, -0.13, 1.0). A negative place count is rejected
        /// before any rounding.
        /// </summary>
        public Vector3 Round(Vector3 vector, int decimalPlaces = 2, MidpointRounding mode = MidpointRounding.AwayFromZero)
        {
            if(decimalPlaces < 0)
            {
                throw new ArgumentException("Decimal places must be equal or greater to zero");
            }

            return new Vector3(Math.Round(vector.X, decimalPlaces, mode),
                               Math.Round(vector.Y, decimalPlaces, mode),
                               Math.Round(vector.Z, decimalPlaces, mode));
        }
    }
}
