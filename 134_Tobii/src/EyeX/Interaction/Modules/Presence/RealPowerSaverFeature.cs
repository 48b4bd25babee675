/*
 * Dims the screen, turns the display off or suspends the workstation after the user has been away,
 * and reverses a dim or display-off when the user returns. Aggregated presence arms three
 * throttled timers while the user is not present. Presence, input or a change in which of the
 * three features is running cancels them. Each timer callback first backs off while
 * ES_DISPLAY_REQUIRED is active. Dimming saves the WMI brightness reading and lowers it step by
 * step on a background task; every path that writes brightness back cancels that task and waits
 * for it first. _currentPowerState is shared by all these paths and gates each transition, and
 * dimming only starts from Lit.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Utils;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class RealPowerSaverFeature : RunnableBase
    {
        /// <summary>
        /// One timer per away action. RestartThrottledInvokers arms them with millisecond delays
        /// from the settings, and ResetThrottledInvokers resets all three together.
        /// </summary>
        private readonly ThrottledInvoker _delayedDimInvoker = new ThrottledInvoker();
        private readonly ThrottledInvoker _delayedTurnOffScreenInvoker = new ThrottledInvoker();
        private readonly ThrottledInvoker _delayedSetSuspendStateInvoker = new ThrottledInvoker();
        private readonly IUserSettings _userSettings;
        private readonly User32Facade _user32Facade;
        private readonly DimScreenFeature _dimScreenFeature;
        private readonly TurnOffDisplayFeature _turnOffDisplayFeature;
        private readonly SuspendWorksationFeature _suspendWorksationFeature;
        private readonly PowerManagementNativeMethods.IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly Kernel32Facade _kernel32;
        private readonly PowerManagementNativeMethods.WinApiPowerManagementWrapper _powerManagementWrapper;
        private readonly IPresenceAggregator _presenceAggregator;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IStatisticRecorder _statisticRecorder;
        /// <summary>
        /// Gates every transition. It starts as None and becomes Lit or DisplayTurnedOff from
        /// monitor power notifications. It becomes Dimmed when DimScreen begins, Lit again after an
        /// undim or an unlock, SessionLocked on lock, WorkstationSuspended before sleep, and None
        /// on halt.
        /// </summary>
        private PowerState _currentPowerState;
        /// <summary>
        /// Level to return to after a dim. With battery saver on it holds the reading scaled up by
        /// the saver fraction, not the raw reading.
        /// </summary>
        private byte _brightnessBeforeDim;
        /// <summary>
        /// Cancels the current dimming loop. DimScreen replaces it with a fresh source on each dim,
        /// so a cancel only reaches the latest loop.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _isDisplayRequiredbyEyeX;
        /// <summary>
        /// Background dimming loop, which WaitForDimTaskToStop blocks on before any brightness is
        /// written back.
        /// </summary>
        private ConfiguredTaskAwaitable _dimTask;
        /// <summary>
        /// _presentChangedLock serializes the presence and feature-state handlers. _powerStatusLock
        /// serializes monitor power, session switch, undim, display-off and display-on.
        /// </summary>
        private readonly object _presentChangedLock = new object();
        private readonly object _powerStatusLock = new object();
        /// <summary>
        /// Last aggregated presence, read by OnFeatureIsRunningChanged to decide whether to re-arm
        /// the timers.
        /// </summary>
        private UserPresence _presenceValue;
        private IThreadDispatcher _dispatcher;
        /// <summary>
        /// Stored as a fraction, so a reported 70 becomes 0.7, and used as the divisor in
        /// DimScreen.
        /// </summary>
        private double _batterSaverBrightnessPercentage;
        private bool _batterySaverEnabled;

        /// <summary>
        /// Stores the dependencies and starts in PowerState.None with a ready cancellation source,
        /// so _cts?.Cancel always has a target. Nothing is subscribed until OnRun.
        /// </summary>
        public RealPowerSaverFeature(IUserSettings userSettings,
            User32Facade user32Facade,
            DimScreenFeature dimScreenFeature,
            TurnOffDisplayFeature turnOffDisplayFeature,
            SuspendWorksationFeature suspendWorksationFeature,
            PowerManagementNativeMethods.IPowerSettingsWatcher powerSettingsWatcher,
            Kernel32Facade kernel32,
            IPresenceAggregator presenceAggregator,
            ICursorPositionManager cursorPositionManager,
            IThreadDispatcherPool threadDispatcherPool,
            IStatisticRecorder statisticRecorder)
        {
            _userSettings = userSettings;
            _user32Facade = user32Facade;
            _dimScreenFeature = dimScreenFeature;
            _turnOffDisplayFeature = turnOffDisplayFeature;
            _suspendWorksationFeature = suspendWorksationFeature;
            _powerSettingsWatcher = powerSettingsWatcher;
            _kernel32 = kernel32;
            _presenceAggregator = presenceAggregator;
            _cursorPositionManager = cursorPositionManager;
            _statisticRecorder = statisticRecorder;

            _currentPowerState = PowerState.None;
            _powerManagementWrapper = new PowerManagementNativeMethods.WinApiPowerManagementWrapper();

            _cts = new CancellationTokenSource();
            _isDisplayRequiredbyEyeX = false;

            _dispatcher = threadDispatcherPool.GetDispatcher(null);
        }

        /// <summary>
        /// Attaches all handlers. _currentPowerState stays None here, so no dim can start until a
        /// later event sets Lit.
        /// </summary>
        protected override void OnRun()
        {
            WriteToLog("RealPowerSaverFeature started");

            SystemEvents.SessionSwitch += OnSessionSwitch;
            SystemEvents.SessionEnding += OnSessinEnding;

            
            _presenceAggregator.AggregatedPresence += OnAggregatorPresenceChanged;
            _presenceAggregator.ReceivedInput += OnReceivedInput;

            SubscribeToFeatureStateChanges();
            // The watcher's Windows power-setting subscription starts before its four events are
            // hooked below.
            SubscribeToPowerSettingsChanges();

            _powerSettingsWatcher.MonitorPowerChanged += OnMonitorPowerStatusChanged;
            _powerSettingsWatcher.BatterySaverStateChanged += OnBatterySaverStateChanged;
            _powerSettingsWatcher.BatterySaverBrightnessPercentageChagned += OnBatterySaverBrightnessPercentageChagned;
            _powerSettingsWatcher.LidSwitchStatusChanged += OnLidSwitchStatusChanged;
        }

        /// <summary>
        /// Resets the timers first so no callback fires during teardown, and writes the saved
        /// brightness back if a dim is active. It then returns the state to None and detaches each
        /// handler that OnRun attached.
        /// </summary>
        protected override void OnHalt()
        {
            WriteToLog("RealPowerSaverFeature stopped");

            ResetThrottledInvokers();

            if (_currentPowerState == PowerState.Dimmed)
            {
                RestoreBrightness();
                WriteToLog($"OnHalt - Trying to return brighntess back to {_brightnessBeforeDim} level");
            }

            _currentPowerState = PowerState.None;

            SystemEvents.SessionSwitch -= OnSessionSwitch;
            SystemEvents.SessionEnding -= OnSessinEnding;

            _powerSettingsWatcher.MonitorPowerChanged -= OnMonitorPowerStatusChanged;
            _powerSettingsWatcher.BatterySaverStateChanged -= OnBatterySaverStateChanged;
            _powerSettingsWatcher.BatterySaverBrightnessPercentageChagned -= OnBatterySaverBrightnessPercentageChagned;
            
            _presenceAggregator.AggregatedPresence -= OnAggregatorPresenceChanged;
            _presenceAggregator.ReceivedInput -= OnReceivedInput;
            _powerSettingsWatcher.LidSwitchStatusChanged -= OnLidSwitchStatusChanged;


            UnsubscribeToFeatureStateChanges();
            UnsubscribeToPowerSettingsChanges();
        }

        /// <summary>
        /// Under _presentChangedLock: Present resets the timers and reverses a dim or display-off,
        /// NotPresent arms timers for the running features, and Unknown only resets them without
        /// restoring anything. Any other enum value throws.
        /// </summary>
        private void OnAggregatorPresenceChanged(object sender, UserPresence e)
        {
            lock (_presentChangedLock)
            {
                _presenceValue = e;
                WriteToLog($"User Presence State changed by aggregator to {e}");
                switch (e)
                {
                    case UserPresence.Present:
                        UserIsPresentAgainRoutine();
                        break;
                    case UserPresence.NotPresent:
                        UserIsNotPresentRoutine();
                        break;
                    case UserPresence.Unknown:
                        ResetThrottledInvokers();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(e), e, null);
                }
            }
        }

        /// <summary>
        /// One handler serves all three features, because any change means re-evaluating all three
        /// timers together.
        /// </summary>
        private void SubscribeToFeatureStateChanges()
        {
            _dimScreenFeature.IsRunningChanged += OnFeatureIsRunningChanged;
            _turnOffDisplayFeature.IsRunningChanged += OnFeatureIsRunningChanged;
            _suspendWorksationFeature.IsRunningChanged += OnFeatureIsRunningChanged;
        }

        private void SubscribeToPowerSettingsChanges()
        {
            _powerSettingsWatcher.SubscribeToWindowsPowerSettings();
        }

        private void SetDisplayRequiredFlag()
        {
            if (_isDisplayRequiredbyEyeX) return;
            SetThreadExecutionStateInternal(
                Kernel32Facade.ThreadExecutionState.EsContinuous |
                Kernel32Facade.ThreadExecutionState.EsDisplayRequired |
                Kernel32Facade.ThreadExecutionState.EsSystemRequired);
            WriteToLog("DisplayRequired flag is set");
            _isDisplayRequiredbyEyeX = true;
        }

        private void ClearDisplayRequiredFlag()
        {
            if (!_isDisplayRequiredbyEyeX) return;
            SetThreadExecutionStateInternal(Kernel32Facade.ThreadExecutionState.EsContinuous);
            WriteToLog("DisplayRequired flag is cleared");
            _isDisplayRequiredbyEyeX = false;
        }

        /// <summary>
        /// Runs when any of the three features starts or stops. All timers are reset and, only if
        /// the user is currently away, re-armed, so only features still running get a timer.
        /// </summary>
        private void OnFeatureIsRunningChanged(object sender, EventArgs e)
        {
            lock (_presentChangedLock)
            {
                ResetThrottledInvokers();
                if (_presenceValue == UserPresence.NotPresent)
                {
                    RestartThrottledInvokers();
                }
            }
        }

        /// <summary>
        /// If the monitor goes off while dimmed, the saved brightness is restored first so the
        /// panel is not left dim. The state is then overwritten with Lit or DisplayTurnedOff
        /// whatever it was; for example, Dimmed becomes DisplayTurnedOff.
        /// </summary>
        private void OnMonitorPowerStatusChanged(bool status)
        {
            lock (_powerStatusLock)
            {
                var statusString = status ? "On" : "Off";
                WriteToLog("Monitor Power Status changed to " + statusString);
                if (_dimScreenFeature.IsRunning && status == false && _currentPowerState == PowerState.Dimmed)
                {
                    RestoreBrightness();
                    WriteToLog($"OnMonitorPowerStatusChanged - Trying to return brighntess back to {_brightnessBeforeDim} level");
                }
                _currentPowerState = status ? PowerState.Lit : PowerState.DisplayTurnedOff;
            }
        }

        /// <summary>
        /// Writes the saved brightness back when the session ends during a dim. Unlike the other
        /// restore paths it takes no lock and leaves the state as Dimmed.
        /// </summary>
        private void OnSessinEnding(object sender, SessionEndingEventArgs e)
        {
            WriteToLog("Session Ending fired");
            if (_dimScreenFeature.IsRunning && _currentPowerState == PowerState.Dimmed)
            {
                RestoreBrightness();
                WriteToLog($"OnSessinEnding - Trying to return brighntess back to {_brightnessBeforeDim} level");
            }
        }

        /// <summary>
        /// Cancels the dim loop and blocks until it has exited, so no late step can lower
        /// brightness after the restore. It then writes the saved level in one call. It does not
        /// change _currentPowerState; callers do that where needed.
        /// </summary>
        private void RestoreBrightness()
        {
            WriteToLog("Waiting for Dim Task to Complete");
            _cts?.Cancel();
            WaitForDimTaskToStop();
            WriteToLog("Dim Task Completed");
            SetBrightness(0, _brightnessBeforeDim);
        }

        /// <summary>
        /// Same restore as the monitor-off case, taken when status is false during a dim. The state
        /// is left unchanged.
        /// </summary>
        private void OnLidSwitchStatusChanged(bool status)
        {
            WriteToLog("Lid status changed to " + status);
            if (_dimScreenFeature.IsRunning && status == false && _currentPowerState == PowerState.Dimmed)
            {
                RestoreBrightness();
                WriteToLog($"OnLidSwitchStatusChanged - Trying to return brighntess back to {_brightnessBeforeDim} level");
            }
        }

        private void OnBatterySaverBrightnessPercentageChagned(double value)
        {
            WriteToLog($"Battery saver brightness is set to {value} %");
            _batterSaverBrightnessPercentage = value / 100.0;
        }

        private void OnBatterySaverStateChanged(bool status)
        {
            WriteToLog($"Battery saver state is set to {status}");
            // Read only by DimScreen when it saves the pre-dim brightness.
            _batterySaverEnabled = status;
        }

        private void UnsubscribeToPowerSettingsChanges()
        {
            _powerSettingsWatcher.UnsubscribeToWindowsPowerSettings();
        }
        private void UnsubscribeToFeatureStateChanges()
        {
            _dimScreenFeature.IsRunningChanged -= OnFeatureIsRunningChanged;
            _turnOffDisplayFeature.IsRunningChanged -= OnFeatureIsRunningChanged;
            _suspendWorksationFeature.IsRunningChanged -= OnFeatureIsRunningChanged;
        }

        /// <summary>
        /// Lock and unlock adjust the state under _powerStatusLock; other switch reasons are
        /// ignored.
        /// </summary>
        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            lock (_powerStatusLock)
            {
                switch (e.Reason)
                {
                    case SessionSwitchReason.SessionLock:
                        WriteToLog("Session locked");
                        if (_dimScreenFeature.IsRunning && _currentPowerState == PowerState.Dimmed)
                        {
                            RestoreBrightness();
                            WriteToLog($"OnSession Switch - Trying to return brighntess back to {_brightnessBeforeDim} level");
                        }

                        // If the display is already off, the state stays DisplayTurnedOff so a
                        // returning user still gets TurnOnMonitor. Otherwise the timers are reset
                        // and SessionLocked blocks DimScreen, which requires Lit.
                        if (_currentPowerState != PowerState.DisplayTurnedOff)
                        {
                            ResetThrottledInvokers();
                            _currentPowerState = PowerState.SessionLocked;
                        }

                        break;
                    case SessionSwitchReason.SessionUnlock:
                        WriteToLog("Session unlocked");
                        // Only a lock recorded here is undone. Any other state set in the meantime
                        // is kept.
                        if (_currentPowerState == PowerState.SessionLocked)
                        {
                            _currentPowerState = PowerState.Lit;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Calls WmiSetBrightness on every monitor instance WMI returns, passing delay first (0 at
        /// every call in this class). A ManagementException is logged and swallowed, so callers
        /// never see one from here.
        /// </summary>
        private void SetBrightness(uint delay, byte targetBrightness)
        {
            try
            {
                var scope = new ManagementScope("root\\WMI");
                var query = new SelectQuery("WmiMonitorBrightnessMethods");

                using (var searcher = new ManagementObjectSearcher(scope, query))
                {
                    using (var objectCollection = searcher.Get())
                    {
                        foreach (ManagementObject mObj in objectCollection)
                        {
                            mObj.InvokeMethod("WmiSetBrightness", new Object[] { delay, targetBrightness });
                        }
                    }
                }
            }
            catch (ManagementException e)
            {
                WriteToLog($"Unable to change brightness with exception - {e.Message}");
            }
        }

        /// <summary>
        /// Returns CurrentBrightness from the first WMI monitor instance that exposes it, or 0 when
        /// none does. Unlike SetBrightness it lets a ManagementException reach the caller, whose
        /// catch blocks handle it.
        /// </summary>
        private byte GetCurrentBrightness()
        {
            var scope = new ManagementScope("root\\WMI");
            var query = new SelectQuery("SELECT * FROM WmiMonitorBrightness");

            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                using (var objectCollection = searcher.Get())
                {
                    foreach (var o in objectCollection)
                    {
                        var managementObject = (ManagementObject) o;
                        foreach (var w in managementObject.Properties)
                        {
                            if (w.Name == "CurrentBrightness")
                            {
                                return (byte) w.Value;
                            }
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Resets the timers, then reverses what the away timers did: a dim is undone stepwise and
        /// a display-off goes through TurnOnMonitor. Other states need nothing.
        /// </summary>
        private void UserIsPresentAgainRoutine()
        {
            ResetThrottledInvokers();
            switch (_currentPowerState)
            {
                case PowerState.Dimmed:
                    StopDimAndStartUndimming();
                    break;
                case PowerState.DisplayTurnedOff:
                    TurnOnMonitor();
                    break;
            }
        }

        /// <summary>
        /// Any input resets the timers and undims. It neither turns the display back on nor re-arms
        /// the timers, so they stay idle until presence or a feature change arms them again.
        /// </summary>
        private void OnReceivedInput(object sender, EventArgs e)
        {
            ResetThrottledInvokers();
            switch (_currentPowerState)
            {
                case PowerState.Dimmed:
                    StopDimAndStartUndimming();
                    break;
            }
        }

        /// <summary>
        /// Order matters: the dim loop must have exited before UnDimScreen ramps up, or both would
        /// write brightness at once.
        /// </summary>
        private void StopDimAndStartUndimming()
        {
            _cts?.Cancel();
            WaitForDimTaskToStop();
            UnDimScreen();
        }

        /// <summary>
        /// If the cancel lands before the task starts, the task is cancelled and its
        /// TaskCanceledException is logged here. A cancel during the loop just makes DoDimInSteps
        /// return normally.
        /// </summary>
        private void WaitForDimTaskToStop()
        {
            try
            {
                _dimTask.GetAwaiter().GetResult();
            }
            catch (TaskCanceledException)
            {
                this.LogWarning("PowerPresence - DimScreen was canceled");
            }
        }

        private void ResetThrottledInvokers()
        {
            _delayedDimInvoker.Reset();
            _delayedTurnOffScreenInvoker.Reset();
            _delayedSetSuspendStateInvoker.Reset();
        }

        /// <summary>
        /// Arms a timer only for features currently running. Settings are in seconds, so a 30 s
        /// timeout becomes 30000 ms.
        /// </summary>
        private void RestartThrottledInvokers()
        {
            if (_dimScreenFeature.IsRunning)
            {
                _delayedDimInvoker.Trigger(
                    DimScreen,
                    _userSettings.Presence.DimScreen.DimScreenTimeoutS * 1000,
                    TriggerMethod.Immediate);
            }

            if (_turnOffDisplayFeature.IsRunning)
            {
                _delayedTurnOffScreenInvoker.Trigger(
                    TurnOffDisplay,
                    _userSettings.Presence.TurnOffDisplay.TurnOffDisplayTimeoutS * 1000,
                    TriggerMethod.Immediate);
            }

            if (_suspendWorksationFeature.IsRunning)
            {
                _delayedSetSuspendStateInvoker.Trigger(
                    PutWorkstationToSleep,
                    _userSettings.Presence.SuspendWorkstation.SuspendWorkstationTimeoutS * 1000,
                    TriggerMethod.Immediate);
            }
        }

        private void UserIsNotPresentRoutine()
        {
            RestartThrottledInvokers();
        }

        /// <summary>
        /// Runs when the dim timer fires and skips unless the state is Lit. If ES_DISPLAY_REQUIRED
        /// is active, it re-arms every running timer instead of dimming.
        /// </summary>
        private void DimScreen()
        {
            try
            {
                if(_currentPowerState != PowerState.Lit) return;

                if (_powerManagementWrapper.IsActivePowerState(PowerManagementNativeMethods.WinApiPowerManagementWrapper
                    .InformationLevel.ESDisplayRequired))
                {
                    WriteToLog("Dimming is aborted because of ES_DISPLAY_REQUIRED");
                    RestartThrottledInvokers();
                    return;
                }

                // Save current brightness so we can return to it later
                _brightnessBeforeDim = GetCurrentBrightness();
                WriteToLog($"Current brightness before dim is {_brightnessBeforeDim}");

                // Battery saver lowers the panel, so the reading is scaled back up: 35 at a
                // fraction of 0.7 gives 35 / 0.7 = 50, rounded away from zero. That value is both
                // the restore target and the start of the dim loop.
                if (_batterySaverEnabled)
                {
                    _brightnessBeforeDim =
                        (byte) Math.Round(_brightnessBeforeDim/_batterSaverBrightnessPercentage,
                            MidpointRounding.AwayFromZero);
                    WriteToLog($"Due to the batter saver mode enabled we adjusting brightness level to {_brightnessBeforeDim}");
                }

                // Set before the task starts because DoDimInSteps returns at once unless the state
                // is Dimmed.
                _currentPowerState = PowerState.Dimmed;
                WriteToLog("Screen is going to dim");

                // A new source for each dim, so an earlier cancel does not stop this loop.
                _cts = new CancellationTokenSource();

                _dimTask = Task.Factory.StartNew(() =>
                {
                    DoDimInSteps(_brightnessBeforeDim);
                }, _cts.Token).ConfigureAwait(false);
            }
            catch (ManagementException)
            {
                this.LogWarning("PowerPresence - DimScreen function is not supported for current monitor");
            }
        }

        /// <summary>
        /// Lowers brightness by one every 30 ms, from currentBrightness down to DimBrightness
        /// inclusive, checking the token before each step. For example, 80 down to 30 takes 51
        /// steps, about 1.5 s. If the start is already below DimBrightness the loop is skipped, but
        /// the dim is still logged and recorded.
        /// </summary>
        private void DoDimInSteps(byte currentBrightness)
        {
            try
            {
                if (_currentPowerState != PowerState.Dimmed) return;

                for (int i = currentBrightness; i >= _userSettings.Presence.DimScreen.DimBrightness; i--)
                {
                    if (_cts.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    Thread.Sleep(30);
                    SetBrightness(0, (byte) i);
                }
                WriteToLog("Screen is dimmed");
                _statisticRecorder.Record("powerpresence.dimscreen.activated",
                    _userSettings.Presence.DimScreen.DimScreenTimeoutS);
            }
            catch (ManagementException)
            {
                this.LogWarning("PowerPresence - DimScreen function is not supported for current monitor");
            }
        }

        /// <summary>
        /// Under _powerStatusLock, raises brightness from the current reading toward the saved
        /// level in UndimBrightnessStep increments, then sets the saved level exactly. For example,
        /// from 30 to 80 in steps of 15 it writes 30, 45, 60, 75, then 80 in the final call. It
        /// returns at once unless the state is Dimmed, so a second caller does nothing.
        /// </summary>
        private void UnDimScreen()
        {
            lock (_powerStatusLock)
            {
                if (_currentPowerState != PowerState.Dimmed) return;

                try
                {
                    var currentBrightness = GetCurrentBrightness();
                    WriteToLog($"Screen is going to undim to {_brightnessBeforeDim} level");
                    
                    for (var i = (uint) currentBrightness;
                        i <= _brightnessBeforeDim;
                        i += _userSettings.Presence.DimScreen.UndimBrightnessStep)
                    {
                        SetBrightness(0, (byte) i);
                    }
                    SetBrightness(0, _brightnessBeforeDim);
                    // Lit is set only after the ramp completes; if GetCurrentBrightness throws,
                    // the state stays Dimmed.
                    _currentPowerState = PowerState.Lit;
                    _statisticRecorder.Record("powerpresence.dimscreen.unactivated");
                    
                }
                catch (ManagementException)
                {
                    this.LogWarning("PowerPresence - Undim screen function is not supported for current monitor");
                }
            }
        }

        /// <summary>
        /// Runs when the display-off timer fires, and backs off like DimScreen while
        /// ES_DISPLAY_REQUIRED is active. It sets no state itself; DisplayTurnedOff comes later
        /// from OnMonitorPowerStatusChanged.
        /// </summary>
        private void TurnOffDisplay()
        {
            if (_powerManagementWrapper.IsActivePowerState(PowerManagementNativeMethods.WinApiPowerManagementWrapper
                .InformationLevel.ESDisplayRequired))
            {
                WriteToLog("Display off is aborted because of ES_DISPLAY_REQUIRED");
                RestartThrottledInvokers();
                return;
            }

            lock (_powerStatusLock)
            {
                try
                {
                    WriteToLog("Screen is going to be off");
                    //Delay TurnOff to flush EyeTrackingData
                    Task.Delay(200).ContinueWith((_) =>
                    {
                        // Runs 200 ms later on a continuation, after the lock is released and the
                        // statistic is recorded. lParam 2 tells SC_MONITORPOWER to turn the
                        // display off.
                        _user32Facade.PostMessage(_powerSettingsWatcher.MsgHandle, WM_SYSCOMMAND, new IntPtr(SC_MONITORPOWER), new IntPtr(2));
                        WriteToLog("PostMessage to turn off display sent");                       
                    });
                    _statisticRecorder.Record("powerpresence.turnoffmonitor.activated");
                }
                catch (ManagementException)
                {
                    this.LogWarning("PowerPresence - TurnOffDisplay function is not supported for current monitor");
                }
            }
        }
        
        /// <summary>
        /// Runs when the suspend timer fires, after the same ES_DISPLAY_REQUIRED check. A running
        /// dim is cancelled and the saved brightness written back first, so the display is not left
        /// dim. The state is set to WorkstationSuspended before SetSuspendState is called.
        /// </summary>
        private void PutWorkstationToSleep()
        {
            if (_powerManagementWrapper.IsActivePowerState(PowerManagementNativeMethods.WinApiPowerManagementWrapper
                .InformationLevel.ESDisplayRequired))
            {
                WriteToLog("Put workstation to Sleep is aborted because of ES_DISPLAY_REQUIRED");
                RestartThrottledInvokers();
                return;
            }

            if (_dimScreenFeature.IsRunning && _currentPowerState == PowerState.Dimmed)
            {
                _cts?.Cancel();
                WaitForDimTaskToStop();
                SetBrightness(0, _brightnessBeforeDim);
                WriteToLog($"Before Put workstation to sleep - Trying to return brighntess back to {_brightnessBeforeDim} level");
            }
            WriteToLog("Workstation is going to sleep");
            _statisticRecorder.Record("powerpresence.gotosleep.activated");
            _currentPowerState = PowerState.WorkstationSuspended;
            PowerManagementNativeMethods.WinApiPowerManagementWrapper.SetSuspendState(false, true, true);
        }

        /// <summary>
        /// Acts only while the state is DisplayTurnedOff. Two chained continuations, starting 200
        /// ms later, each nudge the cursor one pixel right. Independently, after 500 ms, it posts
        /// SC_MONITORPOWER with lParam -1, the value for turning the display on. It sets no state;
        /// Lit comes when the watcher reports the monitor on.
        /// </summary>
        private void TurnOnMonitor()
        {
            

            lock (_powerStatusLock)
            {
                if (_currentPowerState != PowerState.DisplayTurnedOff) return;

                Task.Delay(200)
                    .ContinueWith((t) =>
                    {
                        MoveCursorOnePixelRight();
                    })
                    .ContinueWith((t) =>
                    {
                        MoveCursorOnePixelRight();
                    });


                Task.Delay(500).ContinueWith((_) =>
                {
                    WriteToLog("Screen is going to be on");
                    _user32Facade.PostMessage(_powerSettingsWatcher.MsgHandle, WM_SYSCOMMAND, new IntPtr(SC_MONITORPOWER),
                        new IntPtr(-1));
                    WriteToLog("PostMessage sent to turn on the monitor");

                }); 
            }
        }

        /// <summary>
        /// Does nothing when the cursor position is unknown; otherwise it moves the cursor one
        /// pixel right, for example (400, 300) to (401, 300).
        /// </summary>
        private void MoveCursorOnePixelRight()
        {
            var p = _cursorPositionManager.CurrentPosition;
            if (p.HasValue)
            {
                _cursorPositionManager.MoveTo(
                    new Vector2(p.Value.X + 1, p.Value.Y),
                    CursorPositionRestore.WhenMotionConfirmed);
            }
        }

        private void SetThreadExecutionStateInternal(Kernel32Facade.ThreadExecutionState executionStateFlags)
        {
            _dispatcher.Invoke(() =>
            {
                try
                {
                    var previousState = _kernel32.SetThreadExecutionState(executionStateFlags);
                    
                    WriteToLog("SetThreadExecutionStateInternal worked");
                    var error = Marshal.GetLastWin32Error();
                    if (error != 0)
                    {
                        this.LogWarning(
                            $"Attempted to set thread execution state was set, but there was an error, previous state was: '{previousState}', error code: {error}");
                    }
                }
                catch (Exception e)
                {
                    this.LogWarning("Failed to set thread execution state: " + e);
                }
            });
        }

        /// <summary>
        /// Every log line from this class goes through here with a shared prefix.
        /// </summary>
        private void WriteToLog(string message)
        {
            this.LogDebug("PowerPresence Feature - " + message);
        }

        // Windows Power Management constants used in PostMessage call
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// SC_MONITORPOWER is sent as the wParam of WM_SYSCOMMAND, and its lParam picks the state:
        /// 2 for off and -1 for on, as used above.
        /// </summary>
        private const int SC_MONITORPOWER = 0xF170;
    }
}
