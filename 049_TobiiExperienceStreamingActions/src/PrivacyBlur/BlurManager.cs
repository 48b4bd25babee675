/*
 * Keeps one blur screen per connected display and turns privacy blur on and off across all of
 * them. The constructor hooks battery-saver and display-settings changes and sizes the screen list
 * for the current configuration. Later display changes are marshalled to the UI dispatcher, which
 * resizes the list again. Blur and unblur requests flip one flag under _lock, so repeated requests
 * are ignored and each real change raises BlurChanged. Dispose unhooks both events and dismisses
 * every screen, after which display updates do nothing.
 */
namespace Tobii.Experience.Streaming.Actions.PrivacyBlur
{
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Timing;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

public class BlurManager : IPrivacyBlurManager
{
        /// <summary>
        /// Guards _blurWindows, _isPrivacyBlurred and _isDisposed; Dismiss calls on screens are
        /// made only after it is released.
        /// </summary>
        private readonly object _lock = new object();

        private readonly IScreenManager _screenManager;
        private readonly IBlurScreenFactory _blurScreenFactory;
        private readonly IPowerSettingsWatcher _powerSettingsWatcher;

        private readonly SessionDuration _sessionDuration;
        private List<IBlurScreen> _blurWindows = new List<IBlurScreen>();

        private bool _isPrivacyBlurred;
        private bool _isDisposed;

        public event EventHandler<BlurChangeEventArgs> BlurChanged;

        public BlurManager(IScreenManager screenManager, ITimeProvider timeProvider, IBlurScreenFactory blurScreenFactory, IPowerSettingsWatcher powerSettingsWatcher)
        {
            _screenManager = screenManager;
            _blurScreenFactory = blurScreenFactory;
            _powerSettingsWatcher = powerSettingsWatcher;
            _sessionDuration = new SessionDuration(timeProvider);

            _powerSettingsWatcher.BatterySaverStateChanged += BatterySaverStateChanged;
            _screenManager.DisplaySettingsChanged += ScreenManager_DisplaySettingsChanged;

            // Builds the initial screens; _isPrivacyBlurred is still false here, so none of them
            // start blurred.
            UpdateBlurWindows(_screenManager.Current);
        }

        public void Dispose()
        {
            List<IBlurScreen> windowsToDismiss;
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // The list is swapped under the lock so the Dismiss calls below run without
                // holding it; the flag makes a second Dispose and any later update return early.
                windowsToDismiss = _blurWindows;
                _blurWindows = new List<IBlurScreen>();
                _isDisposed = true;
            }

            _powerSettingsWatcher.BatterySaverStateChanged -= BatterySaverStateChanged;
            _screenManager.DisplaySettingsChanged -= ScreenManager_DisplaySettingsChanged;
            
            foreach (var window in windowsToDismiss)
            {
                window.Dismiss();
            }
        }

        private void ScreenManager_DisplaySettingsChanged(object sender, ScreenAndDisplayConfigurationEventArgs e)
        {
            // Falls back to the calling thread's dispatcher when no WPF Application exists; Invoke
            // blocks the raising thread until the update finishes.
            var blurWindowsDispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            blurWindowsDispatcher.Invoke(() => UpdateBlurWindows(e.Current));
        }

        private void BatterySaverStateChanged(bool status)
        {
            lock (_lock)
            {
                _blurWindows.ForEach(x => x.SetBatterySaverStatus(status));
            }
        }

        /// <summary>
        /// Only the first of repeated requests blurs the screens and raises BlurChanged;
        /// RequestPrivacyScreenUnblur mirrors this for unblurring.
        /// </summary>
        public void RequestPrivacyScreenBlur()
        {
            lock (_lock)
            {
                if (_isPrivacyBlurred)
                {
                    return;
                }

                BlurInternal();
                _isPrivacyBlurred = true;
            }
        }

        public void RequestPrivacyScreenUnblur()
        {
            lock (_lock)
            {
                if (!_isPrivacyBlurred)
                {
                    return;
                }

                UnblurInternal();
                _isPrivacyBlurred = false;
            }
        }

        private void BlurInternal()
        {
            this.LogDebug("Blurring windows");
            _blurWindows.ForEach(x => x.Blur());
            // The same session timer is restarted on both blur and unblur, and its returned value
            // is reported with the new state.
            var elapsed = _sessionDuration.StartNewSession();
            // BlurChanged is raised while _lock is still held.
            BlurChanged?.Invoke(this, new BlurChangeEventArgs(true, elapsed));
        }

        private void UnblurInternal()
        {
            this.LogDebug("Un-blurring windows");
            _blurWindows.ForEach(x => x.Unblur());
            var elapsed = _sessionDuration.StartNewSession();
            BlurChanged?.Invoke(this, new BlurChangeEventArgs(false, elapsed));
        }

        private bool IsBlurred => _isPrivacyBlurred;

        /// <summary>
        /// Reconciles the screen list with a configuration: old screens are reused front to back,
        /// missing ones are created and surplus ones dismissed. Example: three screens and two
        /// displays reuse the first two and dismiss the third; one screen and three displays reuse
        /// it and create two.
        /// </summary>
        private void UpdateBlurWindows(IScreenAndDisplayConfiguration current)
        {
            var len = current.Screens.Count;
            // We will only set new values to the following lists, this way we will
            // guarantee the dispose of the old screen without hide it with an invalid value.
            // e.g. shared screen come back, if we reset list with a value of 0 it will all the screens
            var newScreens = new List<IBlurScreen>(len);
            var screensToDismiss = new List<IBlurScreen>();

            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                for (var i = 0; i < len; ++i)
                {
                    IBlurScreen blurScreen;
                    // Once the old list is used up, new screens are created and blurred if a blur
                    // is active, so a display added during a blur is covered too.
                    if (_blurWindows.Count == 0)
                    {
                        blurScreen = _blurScreenFactory.Create();
                        if (IsBlurred)
                        {
                            blurScreen.Blur();
                        }
                    }
                    else
                    {
                        blurScreen = _blurWindows[0];
                        _blurWindows.RemoveAt(0);
                    }
                    newScreens.Add(blurScreen);

                    blurScreen.SetBounds(current.Screens[i].GetDiuScreenBounds().ToSystemDrawingRectangle());
                }

                // Whatever was not taken from the front of the old list is surplus and is
                // dismissed after the lock is released.
                screensToDismiss.AddRange(_blurWindows);
                _blurWindows = newScreens;
            }

            foreach (var blurScreen in screensToDismiss)
            {
                blurScreen.Dismiss();
            }

            /// We should always check the status instead of just on hooking, in event of the service crashed.
            /// E.g. Battery saver mode status is battery saver -> Service crashed -> Service restarted -> Check the status again will be battery saver.
            BatterySaverStateChanged(_powerSettingsWatcher.IsBatterySaverOn);
        }
    }
}
