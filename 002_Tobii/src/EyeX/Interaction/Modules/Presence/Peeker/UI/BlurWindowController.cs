/*
 * Drives a blur window over a rectangle in display units, and queues every change through the
 * window's UIActionAsync so that the window is touched on its UI thread. Blur captures a
 * screenshot of the stored bounds into the desktop image. It then raises the window and either
 * shows that image (battery-saver mode) or calls the onBlur callback, whose result becomes the
 * blurred flag. Unblur reverses these steps. While not shown, the window is collapsed to 1x1 at
 * the bounds' corner. Until SetBounds runs, the stored bounds are the default empty rectangle.
 */
using System;
using System.Drawing;
using System.Windows;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker.UI
{
    /// <summary>
    /// Handles UI updates concerning the blurscreen window.
    /// </summary>
    internal class BlurWindowController : IBlurScreen
    {
        private readonly IBlurWindow _window;
        private readonly IImage _desktopImage;
        private readonly IScreenshotProvider _screenshotProvider;
        /// <summary>
        /// Returns whether the blur took hold, and that result is kept in _isBlurred; the return
        /// value of _onUnblur is ignored.
        /// </summary>
        private readonly Func<IntPtr, bool> _onBlur;
        private readonly Func<IntPtr, bool> _onUnblur;
        private readonly User32Facade _user32;
        private bool _isBlurred;
        /// <summary>
        /// Mirrors the battery-saver state: when true, the captured image is shown instead of
        /// calling _onBlur.
        /// </summary>
        private bool _useCheapBlurMethod;
        private Rectangle _diuBounds;

        /// <summary>
        /// Is BLUR applied
        /// </summary>
        public bool IsBlurred => _isBlurred;

        public BlurWindowController(IBlurWindow window, IImage desktopImage, IScreenshotProvider screenshotProvider, Func<IntPtr, bool> onBlur, Func<IntPtr, bool> onUnblur, User32Facade user32)
        {
            _window = window;
            _desktopImage = desktopImage;
            _screenshotProvider = screenshotProvider;
            _onBlur = onBlur;
            _onUnblur = onUnblur;
            _user32 = user32;

            // Starts the window collapsed, so it covers nothing until Show or Blur runs.
            Hide();
        }

        /// <summary>
        /// Sets the window's display affinity and makes it a transparent tool window
        /// </summary>
        public void Initialize()
        {
            _user32.SetWindowDisplayAffinity(_window.Handle, User32Facade.DisplayAffinity.WindowCapture);
            _user32.SetTransparentToolWindow(_window.Handle);
        }

        public void Blur()
        {
            _window.UIActionAsync(() =>
            {
                // The capture is queued ahead of DoBlur, whose Show only queues the resize, so the
                // screenshot comes first.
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
            // Stored right away on the caller's thread, so actions queued later (Show, Hide,
            // CaptureDesktop) read the new bounds.
            _diuBounds = diuBounds;
            _window.UIActionAsync(() => MoveWindowTo(diuBounds));
        }

        public void Dismiss()
        {
            _window.UIActionAsync(_window.Close);
        }

        public void SetBatterySaverStatus(bool batterySaverOn)
        {
            _window.UIActionAsync(() =>
            {
                // An unchanged mode returns early, which avoids a needless unblur and reblur.
                if (_useCheapBlurMethod == batterySaverOn)
                {
                    return;
                }

                // Captured before DoUnblur, which clears the live flag; compared on the UI thread,
                // so a switch still queued is seen.
                var wasBlurred = _isBlurred;

                if (wasBlurred)
                {
                    DoUnblur();
                }

                _useCheapBlurMethod = batterySaverOn;

                if (wasBlurred)
                {
                    DoBlur();
                }

                this.LogDebug($"Changed to {(batterySaverOn ? "low" : "high")} power blur");
            });
        }

        public void Show()
        {
            _window.UIActionAsync(() => { MoveWindowTo(_diuBounds); });
        }

        public void Hide()
        {
            // For example, bounds at (100, 50) give a 1x1 window at (100, 51), because
            // MoveWindowTo then shifts it down by one while it is not blurred.
            _window.UIActionAsync(() => { MoveWindowTo(new Rectangle(_diuBounds.Left, _diuBounds.Top, 1, 1)); });
        }

        /// <summary>
        /// Invoke the OnBlur function, after resizing the window
        /// </summary>
        private void DoBlur()
        {
            try
            {
                // Show is queued behind this action, so the resize runs after the blur below; an
                // exception it throws is only logged and the blur goes on.
                Show();
            }
            catch (InvalidOperationException e)
            {
                this.LogDebug("Show window failed", e);
            }
            
            ToggleMaximized(true);

            // A second Blur while already blurred only moves and activates the window, without
            // calling the callback again.
            if (!_isBlurred)
            {
                if (_useCheapBlurMethod)
                {
                    _isBlurred = true;
                    _desktopImage.Visibility = Visibility.Visible;
                }
                else
                {
                    // A false result leaves the flag clear, so the queued move shifts the window
                    // down by one and DoUnblur skips _onUnblur.
                    _isBlurred = _onBlur(_window.Handle);
                }
            }
        }

        /// <summary>
        /// Invoke the OnUnblur function, and loosen the window up a bit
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

                // Cleared whether or not the callback succeeded.
                _isBlurred = false;
            }

            ToggleMaximized(false);

            try
            {
                // If the window is not hidden, it stays at full size but one unit below the
                // bounds' top.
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
        /// Aligns the window with the top of the bounds and activates it when blurred,
        /// otherwise shifts it one unit down.
        /// </summary>
        private void ToggleMaximized(bool isBlurred)
        {
            if (isBlurred)
            {
                _window.Top = _diuBounds.Top;
                _window.Activate();
            }
            else
            {
                // For example, bounds.Top = 0 gives Top = 1 here, and 0 when blurred.
                _window.Top = _diuBounds.Top + 1;
            }
        }

        /// <summary>
        /// Moves the window, and takes any BLUR state into account
        /// </summary>
        private void MoveWindowTo(Rectangle diuBounds)
        {
            _window.Left = diuBounds.Left;
            _window.Top = diuBounds.Top;
            _window.Width = diuBounds.Width;
            _window.Height = diuBounds.Height;

            // While blurred, the window stays level with the bounds' top.
            if (!_isBlurred)
            {
                ToggleMaximized(false);
            }

            _window.OnMoveToWindow();
        }

        private void CaptureDesktop()
        {
            // Uses the stored bounds, not the window's current position.
            _desktopImage.Source = _screenshotProvider.GetFullScreenShot(_diuBounds);
        }
    }
}
