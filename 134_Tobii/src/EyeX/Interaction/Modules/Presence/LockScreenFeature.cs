/*
 * Locks the Windows workstation after the user has been reported absent for a configured time, but
 * only on a single-monitor setup with Windows Hello enabled. Presence changes from the presence
 * manager drive the countdown: NotPresent starts a throttled call to LockScreen and hooks mouse,
 * keyboard and gamepad input. Any such input restarts the countdown, and any other presence value
 * cancels it and unhooks input. The single-monitor flag is set on run and refreshed whenever
 * display settings change, which also adds or removes the presence subscription. When the lock
 * fires while the display-required power state is active, the countdown restarts instead of
 * locking.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Gamepad;
using Tobii.Tech.NETCommon.Input.Keyboard;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Modules.Presence.PowerManagement;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Microsoft.Win32;


namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class LockScreenFeature : RunnableBase
    {
        private readonly IUserSettings _userSettings;
        private readonly PresenceManager _presenceManager;
        private readonly IThrottledInvoker _presenceAwaitingThrottledInvoker;
        private readonly WinApiPowerManagementWrapper _powerManagementWrapper;
        private readonly IMouse _mouse;
        private readonly IKeyboard _keyboard;
        /// <summary>
        /// Cached result of the physical-monitor check, refreshed in OnRun and
        /// DisplaySettingsChanged and read by UpdatePresenceState.
        /// </summary>
        private bool _isMoreThanOneMonitor;
        private IGamepad _gamepad;

        /// <summary>
        /// Win32 call that locks the current user session.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool LockWorkStation();

        public LockScreenFeature(IUserSettings userSettings, PresenceManager presenceManager, IThrottledInvoker presenceAwaitingThrottledInvoker, IMouse mouse, IKeyboard keyboard, IGamepad gamepad)
        {
            _userSettings = userSettings;
            _presenceManager = presenceManager;
            _presenceAwaitingThrottledInvoker = presenceAwaitingThrottledInvoker;
            _mouse = mouse;
            _keyboard = keyboard;
            _gamepad = gamepad;
            _powerManagementWrapper = new WinApiPowerManagementWrapper();
        }

        protected override void OnRun()
        {
            // On a multi-monitor start no presence handler is attached; DisplaySettingsChanged
            // attaches one later if the setup drops to a single monitor.
            _isMoreThanOneMonitor = DisplaySettingsInfo.IsMoreThanOnePhysicalMonitor();

            if (!_isMoreThanOneMonitor)
            {
                SubscribeToPresentChangedEvent();
            }

            SystemEvents.DisplaySettingsChanged += DisplaySettingsChanged;
        }

        protected override void OnHalt()
        {
            // Removing a handler that was never attached is a no-op in C#, so halting is the same
            // whether or not the presence subscription was made.
            _presenceManager.Changed -= OnIsPresentChanged;
            SystemEvents.DisplaySettingsChanged -= DisplaySettingsChanged;
            StopAwaitingForPresence();
        }

        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            _isMoreThanOneMonitor = DisplaySettingsInfo.IsMoreThanOnePhysicalMonitor();

            // The handler is always removed first, so repeated display-change events never leave
            // it attached twice.
            _presenceManager.Changed -= OnIsPresentChanged;

            if (!_isMoreThanOneMonitor)
            {
                SubscribeToPresentChangedEvent();
            }
            else
            {
                StopAwaitingForPresence();
            }
        }

        private void SubscribeToPresentChangedEvent()
        {
            _presenceManager.Changed += OnIsPresentChanged;
            // Applying the current value at once means a user who is already NotPresent starts the
            // countdown without waiting for the next change.
            UpdatePresenceState(_presenceManager.CurrentValue);
        }

        private void LockScreen()
        {
            // When the wrapper reports the display-required state as active, the lock is postponed
            // by one full timeout rather than skipped for good.
            if (_powerManagementWrapper.IsActivePowerState(WinApiPowerManagementWrapper.InformationLevel.ES_DISPLAY_REQUIRED))
            {
                RestartPresenceAwaitingInvoker();
                return;
            }

            StatisticRecorder.Record("presence.screen.locked");
            LockWorkStation();
        }

        private void OnIsPresentChanged(object sender, EngineStateValue<UserPresence> engineStateValue)
        {
            UpdatePresenceState(engineStateValue);
        }

        private void UpdatePresenceState(EngineStateValue<UserPresence> presenceValue)
        {
            // A missing value becomes Unknown, which falls into the else branch and cancels any
            // pending lock.
            UserPresence userPresence = presenceValue.GetValueOrDefault(UserPresence.Unknown);

            if (!_isMoreThanOneMonitor && userPresence == UserPresence.NotPresent && WindowsHelloInfo.IsEnabled())
            {
                // The timeout is set in seconds and passed in milliseconds, so a setting of 30
                // gives 30000.
                _presenceAwaitingThrottledInvoker.Trigger(LockScreen, TriggerMethod.Throttle, _userSettings.Presence.LockScreenSettings.LockScreenTimeoutS * 1000);
                // Handlers are removed before being added, so repeated NotPresent updates never
                // attach them more than once.
                UnsubscribeFromKeyboardMouseEvents();
                SubscribeToKeyboardMouseEvents();
            }
            else
            {
                StopAwaitingForPresence();
            }
        }

        private void SubscribeToKeyboardMouseEvents()
        {
            _mouse.MouseMove += OnMouseMove;
            _mouse.MouseDown += OnMouseDown;
            _mouse.MouseWheel += OnMouseWheel;
            _keyboard.KeyDown += OnKeyDown;
            _gamepad.GamepadRawInput += OnGamepadRawInput;
        }

        private void UnsubscribeFromKeyboardMouseEvents()
        {
            _mouse.MouseMove -= OnMouseMove;
            _mouse.MouseDown -= OnMouseDown;
            _mouse.MouseWheel -= OnMouseWheel;
            _keyboard.KeyDown -= OnKeyDown;
            _gamepad.GamepadRawInput -= OnGamepadRawInput;
        }

        /// <summary>
        /// Cancels the pending lock and stops listening for input. Used when presence is no longer
        /// NotPresent, when a second monitor appears, and on halt.
        /// </summary>
        private void StopAwaitingForPresence()
        {
            _presenceAwaitingThrottledInvoker.Reset();
            UnsubscribeFromKeyboardMouseEvents();
        }

        private void RestartPresenceAwaitingInvoker()
        {
            // Reset comes before Trigger so the wait starts again from this moment, each time with
            // the timeout currently in the settings.
            _presenceAwaitingThrottledInvoker.Reset();
            _presenceAwaitingThrottledInvoker.Trigger(LockScreen, TriggerMethod.Throttle, _userSettings.Presence.LockScreenSettings.LockScreenTimeoutS * 1000);
        }

        /// <summary>
        /// Each input handler below treats user activity as proof of presence and postpones the
        /// lock by a full timeout.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            RestartPresenceAwaitingInvoker();
        }

        private void OnMouseMove(object sender, MouseMoveEventArgs e)
        {
            RestartPresenceAwaitingInvoker();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            RestartPresenceAwaitingInvoker();
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs mouseWheelEventArgs)
        {
            RestartPresenceAwaitingInvoker();
        }

        private void OnGamepadRawInput(object sender, EventArgs e)
        {
            RestartPresenceAwaitingInvoker();
        }

        private void OnJoystickInput(object sender, EventArgs e)
        {
            RestartPresenceAwaitingInvoker();
        }
    }
}
