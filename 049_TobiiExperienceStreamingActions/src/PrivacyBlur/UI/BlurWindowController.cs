namespace Tobii.Experience.Streaming.Actions.PrivacyBlur.UI
{
    using Tobii.Experience.Logging.Abstractions;
    using Tobii.Tech.NETCommon.Interop;
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Interop;
    using Tobii.Experience.Streaming.Domain.Actions;

    /// <summary>
    /// A controller for a window that blurs the screen, while keeping the window out of any stealth modes
    /// </summary>
    internal class BlurWindowController : IBlurScreen
    {
        /// <summary>
        /// Every member below runs its window work through UIActionAsync, so callers on any thread
        /// reach the window only through its dispatcher.
        /// </summary>
        private readonly IBlurWindow _window;
        private readonly IImage _desktopImage;
        private readonly IScreenshotProvider _screenshotProvider;
        private readonly Func<IntPtr, bool> _onBlur;
        private readonly Func<IntPtr, bool> _onUnblur;
        private readonly User32Facade _user32;

        /// <summary>
        /// Set only inside DoBlur and cleared only inside DoUnblur, both of which run on the
        /// window's UI thread.
        /// </summary>
        private bool _isBlurred;

        public bool IsBlurred => _isBlurred;
        /// <summary>
        /// Read and written on the UI thread; SetBatterySaverStatus compares it inside the queued
        /// switch.
        /// </summary>
        private bool _useCheapBlurMethod = false;
        /// <summary>
        /// Last bounds given by SetBounds; Show, Hide, ToggleMaximized and CaptureDesktop all read
        /// it, so it is empty until SetBounds is first called.
        /// </summary>
        private System.Drawing.Rectangle _diuBounds;

        public BlurWindowController(
            IBlurWindow window,
            IImage desktopImage,
            IScreenshotProvider screenshotProvider,
            Func<IntPtr, bool> onBlur,
            Func<IntPtr, bool> onUnblur,
            User32Facade user32)
        {
            _window = window;
            _desktopImage = desktopImage;
            _screenshotProvider = screenshotProvider;
            _onBlur = onBlur;
            _onUnblur = onUnblur;
            _user32 = user32;

            // Runs before any SetBounds, so the window starts as a 1 by 1 window at the origin
            // rather than covering a screen.
            Hide();
        }

        public void Initialize()
        {
            // Keeps the blur window out of screen captures, which also keeps it out of the
            // screenshots taken by CaptureDesktop.
            _user32.SetWindowDisplayAffinity(_window.Handle, User32Facade.DisplayAffinity.WDA_EXCLUDEFROMCAPTURE);
            _user32.SetTransparentToolWindow(_window.Handle);
        }

        public void Blur()
        {
            // The screenshot must be taken before DoBlur shows the window and the image, otherwise
            // the capture would not hold the current desktop.
            _window.UIActionAsync(() =>
            {
                CaptureDesktop();
                DoBlur();
            });
        }

        public void Unblur()
        {
            _window.UIActionAsync(DoUnblur);
        }

        public void SetBounds(Rectangle diuBounds)
        {
            _diuBounds = diuBounds;
            // Offsetting comes from the fact that we would like the GPU to be dormant as much as possible
            // GPU switches to high power mode when we blur windows
            _window.UIActionAsync(() => MoveWindowTo(diuBounds));
        }

        public void Dismiss()
        {
            _window.UIActionAsync(_window.Close);
        }

        /// <summary>
        /// Switching is needed only when the requested method differs from the current one; a
        /// repeated call with the same value returns from the queued UI work without changes.
        /// </summary>
        public void SetBatterySaverStatus(bool batterySaverOn)
        {
            _window.UIActionAsync(() =>
            {
                // If we're already using the blur method that corresponds with the power setting, just return.
                if (_useCheapBlurMethod == batterySaverOn)
                {
                    return;
                }

                // Captured on the UI thread, so the switch restores the blur state that holds
                // when it runs.
                bool wasBlurred = _isBlurred;

                // We need to unblur first if we want to change the method, otherwise things will not work as expected
                if (wasBlurred)
                {
                    DoUnblur();
                }

                // Set between unblur and reblur so each step uses the method that matches it: the
                // old one to remove the blur, the new one to apply it.
                _useCheapBlurMethod = batterySaverOn;

                if (wasBlurred)
                {
                    DoBlur();
                }

                this.LogDebug("Changed to " + (batterySaverOn ? "low" : "high") + " power blur");
            });
        }

        public void Show()
        {
            _window.UIActionAsync(() => MoveWindowTo(_diuBounds));
        }

        public void Hide()
        {
            // Try not to use hiding window due to the fact that you will need to expose the window and hide it again, which will
            // slow down the capturing of the stealth mode.
            // Use an offsetting approach instead
            _window.UIActionAsync(() => MoveWindowTo(new Rectangle(_diuBounds.Left, _diuBounds.Top, 1, 1)));
        }

        /// <summary>
        /// Shows the window, refreshes it, and then applies either the cheap image blur or the
        /// composition blur. Calling it again while already blurred only shows and refreshes the
        /// window.
        /// </summary>
        private void DoBlur()
        {
            try
            {
                Show();
            }
            catch (InvalidOperationException e)
            {
                this.LogDebug("Show window failed", e);
            }

            ToggleMaximized(true);
            if (!_isBlurred)
            {
                if (_useCheapBlurMethod)
                {
                    _isBlurred = true;
                    _desktopImage.Visibility = Visibility.Visible;
                }
                else
                {
                    // With the composition method, the window counts as blurred only when the
                    // accent call reports success, so a failed call can be tried again on the next
                    // Blur.
                    _isBlurred = _onBlur(_window.Handle);
                }
            }
        }

        /// <summary>
        /// Removes the blur with the method that applied it, then shrinks the window away when
        /// ShouldHideWindow allows it.
        /// </summary>
        private void DoUnblur()
        {
            if (_isBlurred)
            {
                if (_useCheapBlurMethod)
                {
                    _desktopImage.Visibility = Visibility.Hidden;
                }
                else
                {
                    _onUnblur(_window.Handle);
                }
                _isBlurred = false;
            }

            ToggleMaximized(false);

            try
            {
                if (_window.ShouldHideWindow())
                {
                    Hide();
                }
            }
            catch (InvalidOperationException e)
            {
                this.LogDebug("Hide window failed", e);
            }
        }

        /// <summary>
        /// With isBlurred true the window sits exactly at the screen top and is activated; with
        /// false it is set one unit lower. Changing Top each time forces a redraw.
        /// </summary>
        private void ToggleMaximized(bool isBlurred)
        {
            // [Windows OS bug] Toggling the maximized property is the only way to "refresh" the UI.
            if (isBlurred)
            {
                // The offset is needed because the Activate call is still asynchronous (even if we wrap the call with InvokeUIActionAsync
                // so that we make sure it is called in the UI thread), and it will bring up the window in front of all the other windows,
                // which is not what we want. To prevent it, we first offset the vertical coordinate, then call the activate function and
                // restore the original position of the window again.
                _window.Top = (double)_diuBounds.Top;
                _window.Activate();
            }
            else
            {
                _window.Top = (double)_diuBounds.Top + 1;
            }
        }

        private void MoveWindowTo(Rectangle diuBounds)
        {
            _window.Left = (double)diuBounds.Left;
            _window.Top = (double)diuBounds.Top;
            _window.Width = diuBounds.Width;
            _window.Height = diuBounds.Height;
            // A window that is blurred keeps its position as it is; only an unblurred window gets
            // the one-unit offset.
            if (!_isBlurred)
            {
                ToggleMaximized(false);
            }
        }

        private void CaptureDesktop()
        {
            // Any failure while capturing leaves Source null, because the provider returns null on
            // errors.
            _desktopImage.Source = _screenshotProvider.GetFullScreenShot(_diuBounds);
        }
    }
}
