/*
 * Feeds user presence into a ScreenBreakModel and periodically sends the model's current, average
 * and accumulated session minutes over the screentime IPC server. Presence arrives from the
 * aggregator and from session end, lock changes and suspend, and every source goes through
 * SetPresence. SetPresence delays an aggregator Present by one second but applies all other
 * statuses at once. A single lock guards the model, the reporting flag and the last presence.
 * Reports flow only once reporting is on and a presence has been applied.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Screentime;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Screentime;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;
namespace Tobii.EyeX.Interaction.Modules.ScreenTime;
[TrackingDeviceStatusConstraint (RequiredDeviceStatus = DeviceStatus.Tracking, FalseValue = ConstraintLevel.Disabled)]
public sealed class ScreenBreaksFeature : RunnableBase
{
    /// <summary>
    /// A Present reading from the presence aggregator waits this long before it reaches the model;
    /// a non-Present reading that arrives within that time cancels it.
    /// </summary>
    internal static readonly TimeSpan SetPresenceDelay = TimeSpan.FromSeconds(1);

    protected override string FeatureName => "Screen breaks";
    private readonly IScreentimeIpcServer _ipc;
    private readonly IScreentimeCommandHandler _screentimeCommandHandler;
    private readonly Tobii.Experience.Streaming.Domain.Windows.ISessionWatcher _sessionWatcher;
    private readonly Tobii.EyeX.Interaction.Foundation.PowerManagementNativeMethods.IPowerModeWatcher _powerModeWatcher;
    private readonly ITimer _periodicReportsTimer;
    private readonly IUserSettings _userSettings;
    /// <summary>
    /// Mirrors the command handler's reporting switch for this feature. It gates SendReport and the
    /// timer start in SetPresence.
    /// </summary>
    private bool _isReporting;
    private readonly object _lock = new object();
    private readonly ScreenBreakModel _model;
    private readonly SettingsUpdateHandler _settingsUpdateHandler;
    /// <summary>
    /// Period of the report timer. It is taken from settings but only applied the next time
    /// StartPeriodicReportsTimer runs.
    /// </summary>
    private TimeSpan _reportInterval;
    private readonly IEyeTrackingDeviceStatusObserver _eyeTrackingDeviceStatusObserver;
    private readonly IDefaultPresenceStreamSelector _presenceStreamSelector;
    private readonly IPresenceAggregatorFactory _presenceAggregatorFactory;
    private readonly ThrottledInvoker _presenceHysteresisInvoker;
    private IPresenceAggregator? _presenceAggregator;
    /// <summary>
    /// Last presence applied to the model. It is null after OnRun until a presence is applied, and
    /// SendReport sends nothing while it is null.
    /// </summary>
    private AggregatedPresenceInfo? _aggregatedPresenceInfo;
    /// <summary>
    /// Latest valid device status, starting as Initializing. SetPresence drops non-error readings
    /// while this is TrackingUnavailable and the model holds Present.
    /// </summary>
    private Tobii.Interaction.Framework.EyeTrackingDeviceStatus _deviceStatus;

    public ScreenBreaksFeature (
        IUserSettings userSettings,
        IScreentimeIpcServer ipcServer,
        IScreentimeCommandHandler screentimeCommandHandler,
        ITimeProvider timeProvider,
        ITimerFactory timerFactory,
        Tobii.Experience.Streaming.Domain.Windows.ISessionWatcher sessionWatcher,
        Tobii.EyeX.Interaction.Foundation.PowerManagementNativeMethods.IPowerModeWatcher powerModeWatcher,
        IEyeTrackingDeviceStatusObserver eyeTrackingDeviceStatusObserver,
        IDefaultPresenceStreamSelector presenceStreamSelector,
        IPresenceAggregatorFactory presenceAggregatorFactory)
    {
        _periodicReportsTimer = timerFactory.Create (_ => SendReport ());
        _ipc = ipcServer;
        _userSettings = userSettings;
        _eyeTrackingDeviceStatusObserver = eyeTrackingDeviceStatusObserver;
        _presenceStreamSelector = presenceStreamSelector;
        _presenceAggregatorFactory = presenceAggregatorFactory;
        _screentimeCommandHandler = screentimeCommandHandler;
        _sessionWatcher = sessionWatcher;
        _powerModeWatcher = powerModeWatcher;

        _presenceHysteresisInvoker = new ThrottledInvoker (timerFactory);

        _eyeTrackingDeviceStatusObserver.Changed += TrackingDeviceStatusChanged;
        // Uses the observer's current value only when that value is valid; the Changed handler
        // subscribed above updates it afterwards.
        _deviceStatus = _eyeTrackingDeviceStatusObserver.CurrentValue?.IsValid == true
            ? _eyeTrackingDeviceStatusObserver.CurrentValue.Value
            : Tobii.Interaction.Framework.EyeTrackingDeviceStatus.Initializing;

        // The break threshold is read only here, so later changes to that setting do not reach the
        // model.
        var breakThreshold = TimeSpan.FromMilliseconds (userSettings.Screentime.ScreenBreaks.BreakThresholdMilliseconds);
        _model = new ScreenBreakModel (timeProvider, breakThreshold);

        // The handler is given UpdateSettings as its callback, and the direct call after it seeds
        // _reportInterval from the current settings before any timer start.
        _settingsUpdateHandler = new SettingsUpdateHandler (
            userSettings,
            UpdateSettings);
        UpdateSettings (userSettings);
    }

    private void OnAggregatedPresence (AggregatedPresenceInfo aggregatedPresenceInfo)
        => SetPresence (aggregatedPresenceInfo, false);

    private void OnSessionEnding (object? sender, EventArgs e)
    {
        var info = new AggregatedPresenceInfo {
            Status = GenericPresenceInfo.PresenceStatus.Away,
            Senders = new HashSet<PresenceProviderType>(),
            Error = false
        };
        // End the time activity when windows is shutting down or logging off.
        SetPresence(info, true);
    }

    private void OnSessionIsLockedChanged (object? sender, bool locked)
    {
        // A lock maps to Away and an unlock to Present; both are applied at once, without the
        // one-second delay.
        var info = new AggregatedPresenceInfo {
            Status = locked ? GenericPresenceInfo.PresenceStatus.Away : GenericPresenceInfo.PresenceStatus.Present,
            Senders = new HashSet<PresenceProviderType>(),
            Error = false
        };

        SetPresence(info, true);
        // After an unlock, a report goes out straight away instead of waiting for the next tick,
        // provided SendReport's reporting and presence conditions hold.
        if (!locked)
        {
            SendReport();
        }
    }

    private void OnPowerModeChanged (object? sender, Microsoft.Win32.PowerModes mode)
    {
        this.LogInfo ($"Power mode changed to {mode}");
        if (mode is Microsoft.Win32.PowerModes.Suspend)
        {
            var info = new AggregatedPresenceInfo {
                Status = GenericPresenceInfo.PresenceStatus.Away,
                Senders = new HashSet<PresenceProviderType>(),
                Error = false
            };

            // End the time activity when windows goes to suspend mode.
            SetPresence(info, true);
        }
    }

    private void StartPeriodicReportsTimer ()
    {
        // A due time of zero sends the first report at once, then one report every
        // _reportInterval.
        _periodicReportsTimer.Change (TimeSpan.Zero, _reportInterval);
    }

    private void StopPeriodicReportsTimer ()
    {
        _periodicReportsTimer.Change (Timeout.InfiniteTimeSpan,Timeout.InfiniteTimeSpan);
    }

    protected override System.Threading.Tasks.Task OnRun ()
    {
        lock (_lock)
        {
            // Cleared so that, after a restart, no report is sent until a fresh presence has been
            // applied.
            _aggregatedPresenceInfo = null;

            // The aggregator's input timing comes from the presence settings in milliseconds, and
            // each aggregated result is passed to OnAggregatedPresence.
            _presenceAggregator = _presenceAggregatorFactory.Create (
                _presenceStreamSelector.DefaultStreams,
                new Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput.HidStatusStreamSettings {
                    InputPresentToAbsentTime = TimeSpan.FromMilliseconds (_userSettings.Presence.PresenceAggregator.InputPresentToAbsentMs),
                    CheckInputInterval = TimeSpan.FromMilliseconds (_userSettings.Presence.PresenceAggregator.CheckInputIntervalMs),
                },
                OnAggregatedPresence);
            _presenceAggregator.Start();

            _sessionWatcher.SessionEnding += OnSessionEnding;
            _sessionWatcher.SessionIsLockedChanged += OnSessionIsLockedChanged;
            _powerModeWatcher.PowerModeChanged += OnPowerModeChanged;

            _screentimeCommandHandler.RegisterFeature (InteractionScreentimeFeature.ScreenBreaks, OnReportStatusChanged);
            // The timer is not started here even if reporting is on; SetPresence starts it when
            // the first presence after this run is applied.
            _isReporting = _screentimeCommandHandler.IsReporting (InteractionScreentimeFeature.ScreenBreaks);
        }
        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected override System.Threading.Tasks.Task OnHalt ()
    {
        lock (_lock)
        {
            // _presenceAggregator is only set in OnRun, so OnHalt expects OnRun to have run first.
            _presenceAggregator!.Stop ();

            // Setting presence to absent ends any session still open in the model; a delayed
            // present still pending is dropped.
            _presenceHysteresisInvoker.Reset ();
            _model.Presence = GenericPresenceInfo.PresenceStatus.Away;

            if (_isReporting)
            {
                StopPeriodicReportsTimer ();
            }
            // Sent whether or not reporting was on, with int.MaxValue in all three fields.
            _ipc.SendScreentimeScreenBreaksUpdate (new InteractionScreentimeScreenBreaks (
                int.MaxValue,
                int.MaxValue,
                int.MaxValue));

            _sessionWatcher.SessionEnding -= OnSessionEnding;
            _sessionWatcher.SessionIsLockedChanged -= OnSessionIsLockedChanged;
            _powerModeWatcher.PowerModeChanged -= OnPowerModeChanged;

            _screentimeCommandHandler.UnregisterFeature (InteractionScreentimeFeature.ScreenBreaks);
        }
        return System.Threading.Tasks.Task.CompletedTask;
    }

    private void OnReportStatusChanged (bool report)
    {
        lock (_lock)
        {
            // Repeated notifications with the same state are ignored. Turning reporting on starts
            // the timer at once, possibly before presence is known; SendReport then returns early
            // until SetPresence stores a presence.
            if (report == _isReporting) return;

            _isReporting = report;

            if (_isReporting)
            {
                StartPeriodicReportsTimer ();
            }
            else
            {
                StopPeriodicReportsTimer ();
            }
        }
    }

    private void SendReport ()
    {
        // The message is built inside the lock and sent after leaving it, so the IPC call runs
        // without holding the lock.
        InteractionScreentimeScreenBreaks? message = null;

        lock (_lock)
        {
            if (!_isReporting || _aggregatedPresenceInfo == null)
            {
                return;
            }
            TimeSpan accumulatedPresenceTime = _model.AccumulatedTimeBeingPresentDuringPeriod;
            TimeSpan averageSessionTimeTime = _model.AverageSessionTimeDuringPeriod;
            // Each duration is floored to whole minutes, so 14 min 59 s is reported as 14.
            message = new InteractionScreentimeScreenBreaks (
                (int) Math.Floor (_model.CurrentSessionTime.TotalMinutes),
                (int) Math.Floor (averageSessionTimeTime.TotalMinutes),
                (int) Math.Floor (accumulatedPresenceTime.TotalMinutes));
        }

        _ipc.SendScreentimeScreenBreaksUpdate (message);
    }

    [SuppressMessage ("IDisposableAndDelegate", "AV1220:Using capture variables in a delegate can lead to unexpected object lifetime extension", Justification = "False positive - no complex object used in closure")]
    private void SetPresence (AggregatedPresenceInfo aggregatedPresenceInfo, bool isEffectiveImmediately)
    {
        lock (_lock)
        {
            // An error reading sets Unknown at once, without touching _aggregatedPresenceInfo and
            // without cancelling a delayed Present that is already pending.
            if (aggregatedPresenceInfo.Error)
            {
                _model.Presence = GenericPresenceInfo.PresenceStatus.Unknown;
                return;
            }

            // This check comes before any status is applied, so in this state even the forced Away
            // from locking, suspend or session end is dropped.
            if (_model.Presence == GenericPresenceInfo.PresenceStatus.Present &&
                _deviceStatus == Tobii.Interaction.Framework.EyeTrackingDeviceStatus.TrackingUnavailable)
            {
                // Do nothing here, Interaction engine says we both are and are not present...
                return;
            }

            // Only a Present that is not marked immediate is deferred. After SetPresenceDelay the
            // callback re-enters SetPresence with isEffectiveImmediately true and passes the
            // checks above again at that time.
            if (!isEffectiveImmediately && !aggregatedPresenceInfo.Error && aggregatedPresenceInfo.Status == GenericPresenceInfo.PresenceStatus.Present)
            {
                _presenceHysteresisInvoker.Trigger (
                            () => SetPresence (aggregatedPresenceInfo, true),
                            SetPresenceDelay,
                            TriggerMethod.IgnoreIfAlreadyTriggered);
            }
            else
            {
                _model.Presence = aggregatedPresenceInfo.Status;

                // Any pending delayed Present is cancelled so that it cannot later overwrite this
                // newer status.
                _presenceHysteresisInvoker.Reset ();

                // The timer starts with the first applied presence when reporting is already on;
                // later presences leave it running as it is.
                bool wasNotReporting = !_aggregatedPresenceInfo.HasValue && _isReporting;
                _aggregatedPresenceInfo = aggregatedPresenceInfo;
                if (wasNotReporting) StartPeriodicReportsTimer ();
            }
        }
    }

    private void TrackingDeviceStatusChanged (object sender, Tobii.Interaction.EngineStateValue<Tobii.Interaction.Framework.EyeTrackingDeviceStatus> engineStateValue)
    {
        // Invalid or null values keep the previous status. This handler runs without taking the
        // lock.
        if (engineStateValue is null || !engineStateValue.IsValid)
            return;
        _deviceStatus = engineStateValue.Value;
    }

    private System.Threading.Tasks.Task UpdateSettings (IUserSettings settings)
    {
        UpdateSettings (settings.Screentime.ScreenBreaks);
        return System.Threading.Tasks.Task.CompletedTask;
    }

    private void UpdateSettings (ScreenBreaksSettings settings)
    {
        // Only the interval is stored; a running timer keeps its old period until it is started
        // again.
        _reportInterval = TimeSpan.FromMilliseconds (settings.UpdateIntervalMilliseconds);
    }
}
