/*
 * Polls the eye tracker core library on a timer until it reports a connected eye tracker, then
 * stores that tracker's URL as the configured default and calls the retry callback.
 * RequestNotification must come first: it stores the callbacks, subscribes to power mode changes
 * and starts the timer, which fires after 100 ms and then every 1000 ms. During a suspend, the
 * next tick stops the timer and blocks on _resumed until resume or disposal, then recreates the
 * timer. _lock guards the timer and the disposed flag.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Config;
using Tobii.Gaze.Core;

namespace Tobii.EyeX.EyeTracking
{
    internal sealed class EyeTrackerConnectionRetryNotifier : IRetryNotifier
    {
        private const int PeriodTimeMillis = 1000;
        private const int InitialTimeMillis = 100;
        private readonly EyeTrackerCoreLibrary _eyeTrackerCoreLibrary;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly object _lock = new object();
        private bool _isInPowerSuspendedMode;
        private bool _disposed;
        private Timer _timer;
        private Action _action;
        private Action _errorAction;
        /// <summary>
        /// The event is created signaled, so a wait made without any preceding suspend does not
        /// block; Suspend resets it, and Resume or Dispose sets it.
        /// </summary>
        private readonly AutoResetEvent _resumed = new AutoResetEvent(true);

        public EyeTrackerConnectionRetryNotifier(EyeTrackerCoreLibrary eyeTrackerCoreLibrary, IConfigurationProvider configurationProvider)
        {
            _eyeTrackerCoreLibrary = eyeTrackerCoreLibrary;
            _configurationProvider = configurationProvider;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                // The flag is set under the lock, so only the first call tears down, and
                // WaitForPowerResumed reads it under the same lock.
                _disposed = true;
            }
            StopTimer();
            SystemEvents.PowerModeChanged -= SystemEventsOnPowerModeChanged;
            // Setting the event releases a tick blocked in WaitForPowerResumed, which then sees
            // _disposed and does not recreate the timer; if the event is already disposed, that
            // wait throws ObjectDisposedException and returns.
            _resumed.Set();
            _resumed.Dispose();
        }

        public void RequestNotification(Action retryAttemptIsDue, Action errorAction)
        {
            _action = retryAttemptIsDue;
            _errorAction = errorAction;
            SystemEvents.PowerModeChanged += SystemEventsOnPowerModeChanged;
            CreateReconnectTimer();
        }

        private void CreateReconnectTimer()
        {
            CreateTimer(OnReconnectTick, InitialTimeMillis, PeriodTimeMillis);
        }

        private void OnReconnectTick(object state)
        {
            // Check if power mode is suspended
            if (_isInPowerSuspendedMode)
            {
                // The timer is disposed before blocking, so no further ticks queue up while this
                // thread waits.
                StopTimer();
                WaitForPowerResumed();
                return;
            }

            Uri connectedEyeTracker = null;

            try
            {
                connectedEyeTracker = _eyeTrackerCoreLibrary.GetConnectedEyeTracker();
            }
            catch (EyeTrackerException e)
            {
                this.LogInfo("Failed to get connected eye tracker with exception " + e);
                // A library exception only skips this tick, and the timer keeps firing.
                return;
            }

            // A null result means no tracker yet, so this tick does nothing and the next one
            // retries 1000 ms later.
            if (connectedEyeTracker != null)
            {
                try
                {
                    _configurationProvider.SetDefaultEyeTrackerUrl(connectedEyeTracker);
                }
                catch (TobiiConfigurationException e)
                {
                    this.LogError("Failed to write to registry! ", e);

                    if (_errorAction != null)
                    {
                        _errorAction();
                    }
                    // After a configuration write failure _action is not called, and this notifier
                    // does not stop its timer here.
                    return;
                }

                // _action is not null-checked, so RequestNotification must have received a
                // non-null retry callback.
                _action();
            }
        }

        private void WaitForPowerResumed()
        {
            try
            {
                // This blocks the timer's thread-pool thread until resume or disposal.
                _resumed.WaitOne();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            lock (_lock)
            {
                if (!_disposed)
                {
                    CreateReconnectTimer();
                }
            }
        }

        /// <summary>
        /// Handle Suspend and Resume mode
        /// </summary>
        private void SystemEventsOnPowerModeChanged(object sender, PowerModeChangedEventArgs args)
        {
            switch (args.Mode)
            {
                case PowerModes.Suspend:
                    this.LogInfo("Power mode changed to Suspend. Stop waiting for eye tracker to become available. ");
                    // Only the flag is set here; the next tick does the actual stopping, and the
                    // event reset makes that tick's wait block.
                    _isInPowerSuspendedMode = true;
                    _resumed.Reset();
                    break;
                case PowerModes.Resume:
                    this.LogInfo("Power mode changed to Resumed. Start waiting for eye tracker to become available.");
                    _isInPowerSuspendedMode = false;
                    _resumed.Set();
                    break;
                case PowerModes.StatusChange:
                    break;
            }
        }


        private void CreateTimer(TimerCallback timerCallback, int dueTime, int period)
        {
            lock (_lock)
            {
                // An existing timer is only rescheduled, so a different callback passed on a later
                // call is ignored while a timer exists.
                if (_timer == null)
                {
                    _timer = new Timer(timerCallback);
                }
                _timer.Change(dueTime, period);
            }
        }

        private void StopTimer()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }
    }
}
