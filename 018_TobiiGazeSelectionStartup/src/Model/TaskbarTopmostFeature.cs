/*
 * Keeps one docked window topmost or not by re-checking every 200 ms on that window's dispatcher.
 * The window should be topmost only when the system flag read into minimizeAnimationEnabled is
 * false and the eye-tracking client has no topmost configuration active. Attaching a new window
 * first detaches the old one, and closing the window stops the timer and drops the window.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Tobii.GazeSelection.Common.EyeTracking;
using Tobii.GazeSelection.Taskbar.Views;
using Tobii.GazeSelection.Taskbar.Views.BarWindows;

namespace Tobii.GazeSelection.Startup.Model
{
    public class TaskbarTopmostFeature : IDockWindowFeature
    {
        private const int DefaultTopmostTimeout = 200;
        private readonly IEyeTrackingEngineClient _eyeTrackingEngineClient;
        private DockedWindow _window;
        private DispatcherTimer _topmostTimer;

        public TaskbarTopmostFeature(IEyeTrackingEngineClient eyeTrackingEngineClient)
        {
            _eyeTrackingEngineClient = eyeTrackingEngineClient;
        }

        private bool ShouldBeTopmost
        {
            get
            {
                var minimizeAnimationEnabled = false;
                // The call writes the flag through the ref argument; the flag starts false, so it
                // stays false if nothing is written.
                NativeMethods.SystemParametersInfo(114, 0, ref minimizeAnimationEnabled, 0);

                return (!minimizeAnimationEnabled && !_eyeTrackingEngineClient.IsTopmostConfigurationActive);
            }
        }

        public void AddFeatureToWindow(DockedWindow window)
        {
            if (_window != null)
            {
                ReleaseWindow();
            }

            // Created disabled on the window's dispatcher, so ticks run on the thread that owns
            // the window; it starts only after the first check and the Closed subscription.
            _topmostTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(DefaultTopmostTimeout),
                                                DispatcherPriority.Normal,
                                                TopmostTimerTickHandler,
                                                window.Dispatcher)
                                                {
                                                    IsEnabled = false
                                                };
            _window = window;


            PerformTopmostCheck();

            _window.Closed += WindowClosedHandler;

            _topmostTimer.Start();
        }

        private void PerformTopmostCheck()
        {
            if (ShouldBeTopmost)
            {
                _window.SetTopmost();
            }
            else
            {
                _window.DiscardTopmost();
            }
        }

        /// <summary>
        /// Each part is null-checked, so calling this again after a release does nothing.
        /// </summary>
        private void ReleaseWindow()
        {
            if (_topmostTimer != null)
            {
                _topmostTimer.IsEnabled = false;
                _topmostTimer = null;
            }

            if (_window != null)
            {
                _window.Closed -= WindowClosedHandler;
                _window = null;
            }
        }

        private void TopmostTimerTickHandler(object sender, EventArgs e)
        {
            PerformTopmostCheck();
        }

        private void WindowClosedHandler(object sender, EventArgs e)
        {
            ReleaseWindow();
        }
    }
}
