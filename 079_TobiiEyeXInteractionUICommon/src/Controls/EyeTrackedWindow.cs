/*
 * Keeps a window that is marked full screen placed over the screen that the eye-tracking screen
 * provider reports. It does this once the native window source is initialized, each time the
 * window becomes visible, and on each display settings change raised while it is visible. The
 * provider's change event is subscribed on showing and removed on hiding, so a hidden window is
 * not moved. Notifications that arrive off the UI thread are re-queued on the window's dispatcher
 * before the bounds are set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.UI.Common.Controls
{
    public class EyeTrackedWindow : Window
    {
        protected readonly IEyeTrackingScreenProvider EyeTrackingScreenProvider;
        private bool _isFullScreen;

        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                _isFullScreen = value;
                // Turning full screen on also disables resizing. Turning it off does not restore
                // ResizeMode, and setting either value does not move the window until the next
                // trigger.
                if (value == true)
                {
                    ResizeMode = ResizeMode.NoResize;
                }
            }
        }

        /// <summary>
        /// Designer-only constructor: outside design mode it throws, because
        /// EyeTrackingScreenProvider would stay null.
        /// </summary>
        protected EyeTrackedWindow()
        {
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                throw new Exception("You were trying to invoke a design time constructor during execution.");
            }
        }

        public EyeTrackedWindow(IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            EyeTrackingScreenProvider = eyeTrackingScreenProvider;
            // Manual startup location and sizing keep WPF from overriding the Top, Left, Width and
            // Height set in MaximizeOnEyeTrackedScreen.
            WindowStartupLocation = WindowStartupLocation.Manual;
            SizeToContent = SizeToContent.Manual;
            SourceInitialized += (s, e) => MaximizeOnEyeTrackedScreen();
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Subscribing only while visible means the provider does not keep firing into a
                // hidden window.
                EyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingScreenProvider_OnTrackedScreenChanged;
                MaximizeOnEyeTrackedScreen();
            }
            else
            {
                EyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= EyeTrackingScreenProvider_OnTrackedScreenChanged;
            }
        }

        private void EyeTrackingScreenProvider_OnTrackedScreenChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
        {
            MaximizeOnEyeTrackedScreen();
        }

        private void MaximizeOnEyeTrackedScreen()
        {
            if (!_isFullScreen)
            {
                return;
            }

            // Provider events may be raised on another thread, and window properties can only be
            // set on the dispatcher's thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(MaximizeOnEyeTrackedScreen));
                return;
            }

            var screenToTrack = EyeTrackingScreenProvider.TrackedScreen();

            Top = screenToTrack.GetDiuScreenTop();
            Left = screenToTrack.GetDiuScreenLeft();
            Width = screenToTrack.GetDiuScreenWidth();
            Height = screenToTrack.GetDiuScreenHeight();
        }
    }
}
