namespace Tobii.EyeX.Interaction.Modules.Presence
{
    using System;
    using System.Management;
    using System.Threading;
    using System.Threading.Tasks;

    using Castle.MicroKernel.Lifestyle;

    using EyeX.Common.Utils;
    using EyeX.Interaction.Core;
    using EyeX.Interaction.Core.InterProcessUtils;
    using EyeX.Interaction.Core.PowerManagementNativeMethods;
    using EyeX.Interaction.Core.Presence;
    using EyeX.Interaction.Core.Statistics;
    using EyeX.Interaction.Core.Utils;
    using EyeX.Interaction.Settings.Configuration;

    using Tobii.Interaction.Model;
    using Framework = Tobii.Interaction.Framework;

    /// <summary>
    /// This class sets dim the screen if user is not present 
    /// Also trying to undim the screen after the user came back
    /// Only one power state could be set by module at the certain time
    /// </summary>
    public class DimScreenFeature : RunnableBase
    {
        #region private fields

        private readonly IUserSettings _userSettings;
        private readonly ThrottledInvoker _delayedDimInvoker = new ThrottledInvoker();
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly IPresenceAggregator _presenceAggregator;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IMonitorPowerController _monitorPowerController;
        private readonly IWinApiPowerManagementWrapper _winApiPowerManagementWrapper;
        private readonly ISessionWatcher _sessionWatcher;
        private readonly IContext _context;
        private PowerState _currentPowerState;
        private bool _batterySaverEnabled;
        private double _batterSaverBrightnessPercentage;
        private byte _brightnessBeforeDim;
        private readonly object _powerStatusLock = new object();
        private readonly object _presentChangedLock = new object();

        private CancellationTokenSource _cts;
        private ConfiguredTaskAwaitable _dimTask;

        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userSettings">Settings wrapper</param>
        /// <param name="powerSettingsWatcher">Power settings wrapper, used to be aware about battery saver status</param>
        /// <param name="presenceAggregator">Aggregated presence wrapper, calls event, once aggregator state changes</param>
        /// <param name="statisticsRecorder">Statistics recorder</param>
        /// <param name="monitorPowerController">Wrapper for physical power controller</param>
        /// <param name="winApiPowerManagementWrapper">Helps to check dim supporting status</param>
        /// <param name="sessionWatcher">Tracks session lock state</param>
        /// <param name="context">Context</param>
        public DimScreenFeature(
            IUserSettings userSettings, 
            IPowerSettingsWatcher powerSettingsWatcher,
            IPresenceAggregator presenceAggregator, 
            IStatisticsRecorder statisticsRecorder, 
            IMonitorPowerController monitorPowerController,
            IWinApiPowerManagementWrapper winApiPowerManagementWrapper,
            ISessionWatcher sessionWatcher, 
            IContext context)
        {
            _userSettings = userSettings;            
            _powerSettingsWatcher = powerSettingsWatcher;
            _presenceAggregator = presenceAggregator;
            _statisticsRecorder = statisticsRecorder;
            _monitorPowerController = monitorPowerController;
            _winApiPowerManagementWrapper = winApiPowerManagementWrapper;
            _sessionWatcher = sessionWatcher;
            _currentPowerState = PowerState.None;
            this._context = context;
        }
        /// <summary>
        /// Subscribe on Power and Presence States
        /// </summary>
        protected override void OnRun()
        {
            _sessionWatcher.SessionIsLockedChanged += OnSessionSwitch;
            _sessionWatcher.SessionEnding += OnSessionEnding;            
            _presenceAggregator.AggregatedPresence += OnAggregatorPresenceChanged;

            // The current monitor and battery saver state are read before subscribing, so the
            // state does not start at None, which would block dimming. The battery saver
            // percentage has no initial read and stays 0 until its event fires.
            OnMonitorPowerStatusChanged(_powerSettingsWatcher.IsMonitorOn);
            OnBatterySaverStateChanged(_powerSettingsWatcher.IsBatterySaverOn);
            _powerSettingsWatcher.MonitorPowerChanged += OnMonitorPowerStatusChanged;
            _powerSettingsWatcher.BatterySaverStateChanged += OnBatterySaverStateChanged;
            _powerSettingsWatcher.BatterySaverBrightnessPercentageChagned += OnBatterySaverBrightnessPercentageChagned;
            _powerSettingsWatcher.LidSwitchStatusChanged += OnLidSwitchStatusChanged;
        }

        /// <summary>
        /// Unsubscribe from listeners
        /// </summary>
        protected override void OnHalt()
        {
            // Cancel the pending timeout first, so a dim cannot start after the screen is restored
            // during halt.
            _delayedDimInvoker.Reset();
            if (_currentPowerState == PowerState.Dimmed)
            {
                RestoreBrightness();
                this.LogDebug($"OnHalt - Trying to return brighntess back to {_brightnessBeforeDim} level");
            }

            _sessionWatcher.SessionIsLockedChanged -= OnSessionSwitch;
            _sessionWatcher.SessionEnding -= OnSessionEnding;            
            _presenceAggregator.AggregatedPresence -= OnAggregatorPresenceChanged;
            _powerSettingsWatcher.MonitorPowerChanged -= OnMonitorPowerStatusChanged;
            _powerSettingsWatcher.BatterySaverStateChanged -= OnBatterySaverStateChanged;
            _powerSettingsWatcher.BatterySaverBrightnessPercentageChagned -= OnBatterySaverBrightnessPercentageChagned;
            _powerSettingsWatcher.LidSwitchStatusChanged -= OnLidSwitchStatusChanged;
        }

        /// <summary>
        /// Track Monitor Power State
        /// </summary>
        /// <param name="turnOn">true if it is set to ON</param>
        private void OnMonitorPowerStatusChanged(bool turnOn)
        {
            lock (_powerStatusLock)
            {
                // Restore before the display goes off, so it does not come back on at the dimmed
                // level.
                if (!turnOn && _currentPowerState == PowerState.Dimmed)
                {
                    RestoreBrightness();
                    this.LogDebug($"OnMonitorPowerStatusChanged - Trying to return brighntess back to {_brightnessBeforeDim} level");
                }

                // A monitor-on event always resets the state to Lit, even if the session is
                // locked. A monitor-off event parks the state at DisplayTurnedOff, so no dim can
                // start.
                _currentPowerState = turnOn ? PowerState.Lit : PowerState.DisplayTurnedOff;
            }
        }

        /// <summary>
        /// Subscribe to user presence changes events
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Aggregated user presence state</param>
        private void OnAggregatorPresenceChanged(object sender, Framework.UserPresence e)
        {
            lock (_presentChangedLock)
            {
                this.LogDebug($"User Presence State changed by aggregator to {e}");

                switch (e)
                {
                    case Framework.UserPresence.Present:
                        // Invoked when user present state changed to true
                        OnUserPresent();
                        break;
                    case Framework.UserPresence.NotPresent:
                        // Invoked when user present state changed to false
                        OnUserNotPresent();
                        break;
                    case Framework.UserPresence.Undefined:
                        // Undefined present state is a possible case because of timeouts in some of these two states
                        _delayedDimInvoker.Reset();
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(e), e, null);
                }
            }
        }

        /// <summary>
        /// Called when the session is ending
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void OnSessionEnding(object sender, EventArgs e)
        {
            this.LogDebug("Session Ending fired");

            // Unlike the other handlers, this one runs without _powerStatusLock.
            if (_currentPowerState == PowerState.Dimmed)
            {
                RestoreBrightness();
                this.LogDebug($"OnSessionEnding - Trying to return brighntess back to {_brightnessBeforeDim} level");
            }
        }

        /// <summary>
        /// Called when session state changes from session to session locked and vise versa
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="isLocked">false if the session has been unlocked</param>
        private void OnSessionSwitch(object sender, bool isLocked)
        {
            lock (_powerStatusLock)
            {
                if (!isLocked)
                {
                    this.LogDebug("Session unlocked");

                    // Unlock returns to Lit only from SessionLocked. A display that is still off
                    // stays DisplayTurnedOff.
                    if (_currentPowerState == PowerState.SessionLocked)
                    {
                        _currentPowerState = PowerState.Lit;
                    }
                }
                else if (isLocked == true)
                {
                    this.LogDebug("Session locked");

                    if (_currentPowerState == PowerState.Dimmed)
                    {
                        RestoreBrightness();
                        this.LogDebug($"OnSession Switch - Trying to return brighntess back to {_brightnessBeforeDim} level");
                    }

                    // When the display is already off, the DisplayTurnedOff state is kept. That
                    // way the later monitor-on event, rather than unlock, is what returns the
                    // state to Lit.
                    if (_currentPowerState == PowerState.DisplayTurnedOff)
                    {
                        return;
                    }

                    _currentPowerState = PowerState.SessionLocked;
                }
            }
        }

        /// <summary>
        /// Called once presence state changes to true
        /// </summary>
        private void OnUserPresent()
        {
            _delayedDimInvoker.Reset();

            if (_currentPowerState == PowerState.Dimmed)
            {
                StopDimAndStartUndimming();
            }
        }

        /// <summary>
        /// Called when presence state changes to false
        /// </summary>
        private void OnUserNotPresent()
        {
            RestartThrottledInvoker();
        }

        /// <summary>
        /// Restarts the throttled invoker to dim screen after a given time
        /// </summary>
        private void RestartThrottledInvoker()
        {
            // Reset runs before Trigger so that repeated NotPresent events restart the countdown
            // rather than stacking several dims.
            _delayedDimInvoker.Reset();
            // The setting is in seconds, and the invoker takes milliseconds. Example: 30 s becomes
            // 30000 ms.
            _delayedDimInvoker.Trigger(DimScreen, _userSettings.Presence.DimScreen.DimScreenTimeoutS * 1000);
        }

        /// <summary>
        /// Called by ThrottledInvoker once timeout has passed
        /// </summary>
        private void DimScreen()
        {
            lock (_powerStatusLock)
            try
            {
                // The screen dims only from Lit. SessionLocked, DisplayTurnedOff, None and an
                // already Dimmed state all cancel this attempt without re-arming the timer.
                if (_currentPowerState != PowerState.Lit)
                {
                    return;
                }

                // While the display-active power request is in effect (for example, during video
                // playback), dimming is skipped. The timer is re-armed so the check runs again
                // after another full timeout.
                if (_winApiPowerManagementWrapper.IsActivePowerState(InformationLevel.DisplayActive))
                {
                    this.LogDebug("Dimming is aborted because of ES_DISPLAY_REQUIRED");
                    RestartThrottledInvoker();
                    return;
                }

                _brightnessBeforeDim = this._monitorPowerController.GetCurrentBrightness();
                this.LogDebug($"Current brightness before dim is {_brightnessBeforeDim}");

                if (_batterySaverEnabled && _batterSaverBrightnessPercentage > 0)
                {
                    // Battery saver scales the panel's reported level by the saver fraction, so
                    // dividing by that fraction recovers the user's own level. Example: the panel
                    // reports 35 and the fraction is 0.7, so 35 / 0.7 = 50 is stored. If the
                    // percentage event has not yet fired, the fraction is 0 and the reported
                    // level is kept as is. A quotient above 255 is capped at 255.
                    _brightnessBeforeDim = ((byte)Math.Min(byte.MaxValue, Math.Round(_brightnessBeforeDim / _batterSaverBrightnessPercentage, MidpointRounding.AwayFromZero)));
                    this.LogDebug($"Due to the batter saver mode enabled we adjusting brightness level to {_brightnessBeforeDim}");
                }
                
                // The state is set to Dimmed before the task starts, because DoDimInSteps returns
                // at once unless it sees Dimmed. OnUserPresent also relies on Dimmed to trigger
                // the undim.
                _currentPowerState = PowerState.Dimmed;
                this.LogDebug("Screen is going to dim");
               
                _cts = new CancellationTokenSource();
                
                // This runs on a pool thread, so it reads _brightnessBeforeDim and _cts while
                // other handlers may replace or restore them. The cancel token is checked only
                // before the task starts; once it runs, the per-step check inside DoDimInSteps is
                // what stops it.
                _dimTask = Task.Factory.StartNew(() =>
                {
                    DoDimInSteps(_brightnessBeforeDim);
                }, _cts.Token).ConfigureAwait(false);

                _statisticsRecorder.Record("powerpresence.dimscreen.activated");
            }
            catch (ManagementException)
            {
                this.LogWarning("PowerPresence - DimScreen function is not supported for current monitor");
            }
        }

        /// <summary>
        /// Dim screen in smooth steps
        /// </summary>
        /// <param name="currentBrightness">current screen brightness</param>
        private void DoDimInSteps(byte currentBrightness)
        {
            try
            {
                if (_currentPowerState != PowerState.Dimmed)
                {
                    return;
                }

                byte dimBrightnessStep = _userSettings.Presence.DimScreen.DimBrightnessStep;
                // A zero step would leave the loop variable unchanged and the loop would never
                // end, so it is forced to 1.
                if (dimBrightnessStep == 0)
                {
                    dimBrightnessStep = 1;
                }

                // The loop counts in int so that subtracting the step cannot wrap below zero the
                // way a byte would. Example: from 50 with step 10 and a floor of 15, it writes 50,
                // 40, 30 and 20, then stops. The floor itself is written only when the steps land
                // on it exactly.
                for (int i = currentBrightness; i >= _userSettings.Presence.DimScreen.DimBrightness; i -= dimBrightnessStep)
                {
                    if (_cts.Token.IsCancellationRequested)
                    {
                        return;
                    }

                    // The pause between steps makes the fade visible: about 30 ms for each
                    // brightness step.
                    Thread.Sleep(30);
                    this._monitorPowerController.SetBrightness(0u, (byte)i);
                }

                this.LogDebug("Screen is dimmed");
                _statisticsRecorder.Record("powerpresence.dimscreen.activated", _userSettings.Presence.DimScreen.DimScreenTimeoutS);
            }
            catch (ManagementException)
            {
                this.LogWarning("PowerPresence - DimScreen function is not supported for current monitor");
            }
        }

        /// <summary>
        /// Undim screen back after user comes back 
        /// </summary>
        private void UnDimScreen()
        {
            lock (_powerStatusLock)
            {
                if (_currentPowerState != PowerState.Dimmed)
                {
                    return;
                }

                try
                {
                    var brightnessBeforeUndim = _monitorPowerController.GetCurrentBrightness();
                    this.LogDebug($"Screen is going to undim to {_brightnessBeforeDim} level");

                    byte undimBrightnessStep = _userSettings.Presence.DimScreen.UndimBrightnessStep;
                    // A zero step would never reach the target and the loop would never end, so it
                    // is forced to 1.
                    if (undimBrightnessStep == 0)
                    {
                        undimBrightnessStep = 1;
                    }

                    // The loop counts in int, so adding the step cannot wrap around the way a
                    // byte would. Unlike the dim loop, it has no pause between
                    // writes.
                    for (int i = brightnessBeforeUndim; i <= _brightnessBeforeDim; i += undimBrightnessStep)
                    {
                        _monitorPowerController.SetBrightness(0u, (byte) i);
                    }

                    // The stepped loop can stop short of the target, as in 23, 33, 43 toward 50,
                    // so the exact pre-dim level is written last.
                    _monitorPowerController.SetBrightness(0u, _brightnessBeforeDim);
                    _currentPowerState = PowerState.Lit;

                    // The notice is sent only while the persisted flag is unset. This method does
                    // not set that flag.
                    if (!_userSettings.PersistentSettings.UnDimScreenToastShown)
                    {
                        _context.SetStateAsync(SignalledNotificationStatePaths.ShowNotification, SignalledNotificationType.UnDimScreen);
                        this.LogDebug($"Method {nameof(UnDimScreen)} sends {SignalledNotificationStatePaths.ShowNotification} with enum {SignalledNotificationType.UnDimScreen}.");
                    }

                    _statisticsRecorder.Record("powerpresence.dimscreen.unactivated");
                }
                catch (ManagementException)
                {
                    this.LogWarning("PowerPresence - Undim screen function is not supported for current monitor");
                }
            }
        }

        /// <summary>
        /// Stops dimming monitor brightness and start to undim it
        /// </summary>
        private void StopDimAndStartUndimming()
        {
            // Cancel first and wait for the dim loop to finish before undimming. Otherwise the dim
            // loop's writes could interleave with the undim writes and leave the screen darker.
            _cts?.Cancel();            
            WaitForDimTaskToStop();
            UnDimScreen();
        }

        /// <summary>
        /// Wait dim till it is completed
        /// </summary>
        private void WaitForDimTaskToStop()
        {
            // _dimTask is default until the first dim, and in that case GetResult returns
            // immediately. A cancelled task ends up here as a TaskCanceledException, which is
            // logged rather than rethrown.
            try
            {
                _dimTask.GetAwaiter().GetResult();
            }
            catch (TaskCanceledException)
            {
                this.LogWarning("PowerPresence - DimScreen was canceled");
            }
        }

        /// <summary>
        /// Handling lid switch state
        /// </summary>
        /// <param name="status">false if lid is closed</param>
        private void OnLidSwitchStatusChanged(bool status)
        {
            this.LogDebug($"Lid status changed to {status}");

            // false means the lid closed. Brightness is restored but the state is left unchanged.
            if (!status && _currentPowerState == PowerState.Dimmed)
            {
                RestoreBrightness();
                this.LogDebug($"OnLidSwitchStatusChanged - Trying to return brighntess back to {_brightnessBeforeDim} level");
            }

        }

        /// <summary>
        /// Cancel current dim task and return current brightness back to normal
        /// </summary>
        private void RestoreBrightness()
        {
            this.LogDebug("Waiting for Dim Task to Complete");
            _cts?.Cancel();
            WaitForDimTaskToStop();
            this.LogDebug("Dim Task Completed");
            // The stored pre-dim level is written directly, with no stepping. The power state is
            // not changed here; each caller decides the next state.
            this._monitorPowerController.SetBrightness(0u, _brightnessBeforeDim);
        }

        /// <summary>
        /// Track battery saver state
        /// </summary>
        /// <param name="status">true if battery saver mode is enabled</param>
        private void OnBatterySaverStateChanged(bool status)
        {
            this.LogDebug($"Battery saver state is set to {status}");
            _batterySaverEnabled = status;
        }

        /// <summary>
        /// Track battery saver brightness priority
        /// </summary>
        /// <param name="value">Percentage of monitor brightness - battery saver mode will set</param>
        private void OnBatterySaverBrightnessPercentageChagned(double value)
        {
            this.LogDebug($"Battery saver brightness is set to {value} %");
            // The value arrives as a percentage and is kept as a fraction. Example: 70 becomes
            // 0.7.
            _batterSaverBrightnessPercentage = value / 100;
        }
    }
}
