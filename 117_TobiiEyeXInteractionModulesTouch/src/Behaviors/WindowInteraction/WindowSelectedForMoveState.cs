/*
 * Moves or docks one selected window from touchpad gestures, as one state of a window interaction
 * state machine. ActivateScreenOverlay shows either the screen region selector, for windows with a
 * maximize box, or a dimmed overlay. Update then receives each touchpad state change. While one
 * finger is held, OnTouchpadMoved drags the window, which is clamped so at most half of it lies
 * past the eye tracking screen, or it arms a docking region when the motion points toward one. On
 * release the armed region is applied, the overlay is closed, and a NoWindowSelectedState is
 * returned from the factory.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Tobii.Tech.NETCommon.Mathematics;
using Size = System.Windows.Size;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.ScreenRegionSelecting;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core.ForegroundManager;
using Tobii.EyeX.Interaction.Core.ScreenRegionSelecting.ViewModels;
using Tobii.EyeX.Interaction.Core.Views;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.WindowInteraction
{
    public class WindowSelectedForMoveState : IWindowInteractionState
    {
        private readonly IWindowInteractionStateFactory _windowInteractionStateFactory;
        private readonly User32Facade _user32;
        private readonly ScreenRegionSelector _screenRegionSelector;
        private readonly ITouchpad _touchpadService;
        private readonly IHighlightDisplay _highlightDisplay;
        private readonly IEyeTrackingScreenBoundsProvider _eyeTrackingScreenBoundsProvider;

        private IntPtr _selectedWindow;
        private ScreenRegion _dockingRegion;
        private MoveWindowOverlayWindow _overlayWindow;
        /// <summary>
        /// Throttles the actual window moves; deltas that arrive between runs are summed in the
        /// aggregated fields and applied together.
        /// </summary>
        private ThrottledInvoker _moveWindowInterval = new ThrottledInvoker(30, null);

        /// <summary>
        /// Timestamp of the first finger in the previous Moved event, used to measure the gap to
        /// the next event.
        /// </summary>
        private int _newTimeStamp;
        /// <summary>
        /// Set by a pause of more than 50 timestamp units while a docking region is armed; only
        /// after that can a larger move cancel the region.
        /// </summary>
        private bool _deltaTimeStampThresholdMet;
        /// <summary>
        /// Sums of X and negated Y deltas since the last throttled move; both are reset to zero
        /// once the move runs.
        /// </summary>
        private int _aggregatedDeltaX;
        private int _aggregatedDeltaY;

        public WindowSelectedForMoveState(
            IWindowInteractionStateFactory windowInteractionStateFactory,
            User32Facade user32,
            ScreenRegionSelector screenRegionSelector,
            ITouchpad touchpadService,
            IHighlightDisplay highlightDisplay,
            IEyeTrackingScreenBoundsProvider eyeTrackingScreenBoundsProvider,
            IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            IForegroundWindowManager foregroundWindowManager)
        {
            _windowInteractionStateFactory = windowInteractionStateFactory;
            _user32 = user32;
            _screenRegionSelector = screenRegionSelector;
            _touchpadService = touchpadService;
            _highlightDisplay = highlightDisplay;
            _eyeTrackingScreenBoundsProvider = eyeTrackingScreenBoundsProvider;

            _screenRegionSelector.ScreenRegionHighlightChanged += OnScreenRegionHighlightChanged;

            // The dimmed overlay is created once and reused; it is shown for windows without a
            // maximize box and hidden again on release.
            _overlayWindow = new MoveWindowOverlayWindow(eyeTrackingScreenProvider, true)
            {
                Background = Brushes.Black,
                Opacity = 0.7
            };
        }

        /// <summary>
        /// Handle of the window to act on; set it before ActivateScreenOverlay or Update, since
        /// both branch on this window's style.
        /// </summary>
        public IntPtr SelectedWindow
        {
            get
            {
                return _selectedWindow;
            }
            set
            {
                _selectedWindow = value;
            }
        }

        /// <summary>
        /// Returns the handle of the overlay that was shown, or IntPtr.Zero when no window is
        /// selected; with a zero handle GetWindowLong yields no style bits, so neither branch runs.
        /// </summary>
        public IntPtr ActivateScreenOverlay()
        {
            IntPtr screenOverlayWindowHandle = IntPtr.Zero;
            if (IsValidDockingWindow(SelectedWindow))
            {
                _screenRegionSelector.Open();
                return _screenRegionSelector.SetOverlayToForegroundWindow();
            }
            else if(SelectedWindow != IntPtr.Zero)
            {
                _overlayWindow.Show();
                return _overlayWindow.GetHandle();
            }

            return screenOverlayWindowHandle;
        }

        public IWindowInteractionState Update(TouchPadStateChangedEventArgs touchPadStateChangedEventArgs)
        {
            // Checking whether user started new action (click) on touchpad.
            // In such case, displayed highlighted rectangles should disappear.
            if (touchPadStateChangedEventArgs.NewState is OneFingerDownState)
            {
                _highlightDisplay.ClearAllHighlights();
            }

            // Both branches handle the same finger transitions; on release, dockable windows also
            // apply the armed region and close the region selector, while other windows only hide
            // the dimmed overlay.
            if (IsValidDockingWindow(SelectedWindow))
            {
                if (touchPadStateChangedEventArgs.NewState is OneFingerHeldState)
                {
                    // Movement is tracked only while one finger is held; the handler stays
                    // attached until the touchpad leaves the held state.
                    _touchpadService.Moved += OnTouchpadMoved;
                    return this;
                }

                if (touchPadStateChangedEventArgs.OldState is OneFingerHeldState)
                {
                    // The handler is detached before the PristineState check, so dragging stops on
                    // a held-to-released transition before docking is applied.
                    _touchpadService.Moved -= OnTouchpadMoved;
                }

                if (touchPadStateChangedEventArgs.NewState is PristineState)
                {
                    // Applies the region OnTouchpadMoved last armed; if the finger dragged after
                    // arming, _dockingRegion is already null and the window keeps its dragged
                    // position.
                    TryDocking();

                    _highlightDisplay.ClearAllHighlights();
                    _screenRegionSelector.Close();
                    return _windowInteractionStateFactory.Create<NoWindowSelectedState>();
                }
            }
            else
            {
                if (touchPadStateChangedEventArgs.NewState is OneFingerHeldState)
                {
                    _touchpadService.Moved += OnTouchpadMoved;
                    return this;
                }

                if (touchPadStateChangedEventArgs.OldState is OneFingerHeldState)
                {
                    _touchpadService.Moved -= OnTouchpadMoved;
                }

                if (touchPadStateChangedEventArgs.NewState is PristineState)
                {

                    _overlayWindow.Hide();

                    return _windowInteractionStateFactory.Create<NoWindowSelectedState>();
                }

            }

            // Any other transition, such as entering the one-finger-down state, keeps this state
            // active.
            return this;
        }

        /// <summary>
        /// The region's name decides what happens: "Top" posts a message to the window instead of
        /// setting bounds, and every other region sets the window's position and size to
        /// DockingBounds, truncated to whole pixels, without changing its z-order.
        /// </summary>
        private void TryDocking()
        {
            if (_dockingRegion != null)
            {
                if (_dockingRegion.Name.Equals("Top"))
                {
                    _user32.PostMessage(_selectedWindow, 274, new IntPtr(61488), new IntPtr(0));
                }
                else
                {
                    if (
                        _user32.SetWindowPos(_selectedWindow, IntPtr.Zero,
                            (int)_dockingRegion.DockingBounds.Left,
                            (int)_dockingRegion.DockingBounds.Top,
                            (int)_dockingRegion.DockingBounds.Width,
                            (int)_dockingRegion.DockingBounds.Height,
                            (uint)SWP.NOZORDER) == 0)
                    {
                        // A zero return from SetWindowPos means failure; the parameterless
                        // Win32Exception picks up the last Win32 error for the log text.
                        Win32Exception error = new Win32Exception();
                        this.LogInfo("Error setting new position and size for window: " + error);
                    }
                }
            }
        }

        /// <summary>
        /// Method handling <see cref="ScreenRegionHighlightChanged" /> event.
        /// </summary>
        /// <param name="eventArgs">Event arguments.</param>
        private void OnScreenRegionHighlightChanged(object sender, ScreenRegionHighlightChangedEventArgs eventArgs)
        {
            // Not currently used
        }

        /// <summary>
        /// Runs for each touchpad move while one finger is held. An armed docking region freezes
        /// the window until a pause longer than 50 timestamp units occurs; after that pause, a move
        /// longer than 5 disarms the region. Moves shorter than 5 or longer than 200 are dropped. A
        /// move pointing toward a newly selected region arms it, and any other move drags the
        /// window.
        /// </summary>
        private void OnTouchpadMoved(object sender, TouchpadMoveEventArgs touchpadMoveEventArgs)
        {
            Rect targetWindowRect = NativeWindowUtils.GetWindowRect(_selectedWindow);
            // Rect.Empty means the window's rectangle could not be read, so nothing is moved.
            if (targetWindowRect.Equals(Rect.Empty))
            {
                return;
            }

            int currentTimeStamp = _newTimeStamp;
            // Only Fingers[0] is read; the first event after construction is compared against a
            // starting value of zero.
            _newTimeStamp = touchpadMoveEventArgs.Fingers[0].TimeStamp;
            var deltaTimeStamp = _newTimeStamp - currentTimeStamp;
            var deltaX = touchpadMoveEventArgs.XDelta;
            // Y is negated, so the vector's Y sign is flipped relative to the touchpad's YDelta,
            // both for dragging and for the docking direction test.
            var deltaY = -touchpadMoveEventArgs.YDelta;
            var touchpadDeltaVec = new Vector2(deltaX, deltaY);

            double touchpadDeltaVecLength = touchpadDeltaVec.Length();

            if (_dockingRegion != null)
            {
                // Example: a previous timestamp of 1000 and a current one of 1080 give a delta of
                // 80, which arms the flag and lets this move fall through to the checks below; a
                // delta of 20 with the flag unset returns here and the window stays put.
                if (deltaTimeStamp > 50)
                {
                    _deltaTimeStampThresholdMet = true;
                }
                else if (_deltaTimeStampThresholdMet && touchpadDeltaVecLength > 5)
                {
                    // Clearing the region and falling through lets the same move either arm
                    // another region or resume dragging.
                    _dockingRegion = null;
                }
                else
                {
                    return;
                }
            }

            if (touchpadDeltaVecLength < 5)
            {
                return;
            }

            if (touchpadDeltaVecLength > 200)
            {
                return;
            }

            var newRegion = _screenRegionSelector.GetSelected();
            // The last condition stops the region that is already armed from being highlighted
            // again; if that same region is selected after the pause, this test fails and the code
            // below disarms it and drags.
            if (touchpadDeltaVecLength >= 5 && newRegion != null && ShouldDockTo(newRegion, touchpadDeltaVec) && _dockingRegion != newRegion)
            {
                _highlightDisplay.ClearAllHighlights();

                HighlightCurrentDockingRegion(newRegion);

                _dockingRegion = newRegion;
                // Clearing the flag makes the freeze above apply anew to the region just armed.
                _deltaTimeStampThresholdMet = false;
                return;
            }

            // Each drag step clears the docking highlight and region, so releasing after a drag
            // does not dock.
            _highlightDisplay.ClearAllHighlights();
            _dockingRegion = null;

            _aggregatedDeltaX += deltaX;
            _aggregatedDeltaY += deltaY;
            
            // The lambda runs at most once per throttling interval. The summed deltas are halved
            // with integer division, for example an aggregate of (7, -3) moves the window by (3,
            // -1), and then reset to zero.
            _moveWindowInterval.Trigger(
            () =>
            {
                MoveWindow(targetWindowRect, _aggregatedDeltaX / 2 , _aggregatedDeltaY / 2);
                _aggregatedDeltaX = 0;
                _aggregatedDeltaY = 0;

            }, TriggerMethod.CallOncePerInterval);

            
        }

        /// <summary>
        /// Computes the new top-left corner from the rectangle read for the event and the given
        /// delta, then clamps each axis so that no more than half the window's width or height lies
        /// past the eye tracking screen bounds.
        /// </summary>
        private void MoveWindow(Rect targetWindowRect, int xDelta, int yDelta)
        {
            double newX = targetWindowRect.Left + xDelta;
            double newY = targetWindowRect.Top + yDelta;

            var newLeft = targetWindowRect.Left + xDelta;
            var newRight = targetWindowRect.Right + xDelta;
            var newTop = targetWindowRect.Top + yDelta;
            var newBottom = targetWindowRect.Bottom + yDelta;

            var screenBounds = _eyeTrackingScreenBoundsProvider.ScreenBounds;

            // The right side of the window is outside of the screen, keep at most half of it beyond the right edge.
            
            double rightSidePassThreshold = newRight - screenBounds.Right;
            // Example: a screen right edge of 1920 and a window with left 1500 and width 600,
            // moved by xDelta 200, give newRight 2300 and an overshoot of 380, which is at least
            // 300; newX becomes 1620, putting the right edge at 2220, exactly half the window
            // beyond the screen.
            if (rightSidePassThreshold >= targetWindowRect.Width / 2)
            {
                newX = screenBounds.Right - targetWindowRect.Width / 2;
            }

            var leftSidePassThreshold = screenBounds.Left - newLeft;
            // This mirrors the right-edge rule: setting newX to Left minus half the width leaves
            // the window's right half on screen.
            if (leftSidePassThreshold >= targetWindowRect.Width / 2)
            {
                newX = screenBounds.Left - targetWindowRect.Width / 2;
            }

            var topSidePassThreshold = screenBounds.Top - newTop;
            if (topSidePassThreshold >= targetWindowRect.Height / 2)
            {
                newY = screenBounds.Top - targetWindowRect.Height / 2;
            }

            // Bottom of the window is outside of the screen, keep at most half of it beyond the bottom edge.
            var bottomSidePassThreshold = newBottom - screenBounds.Bottom;
            if (bottomSidePassThreshold >= targetWindowRect.Height / 2)
            {
                newY = screenBounds.Bottom - targetWindowRect.Height / 2;
            }

            // The zero width and height are ignored because of NOSIZE, so only the position
            // changes.
            if (
                _user32.SetWindowPos(_selectedWindow, IntPtr.Zero,
                    (int)newX,
                    (int)newY,
                    0,
                    0,
                    (uint)(SWP.NOZORDER | SWP.NOSIZE)) == 0)
            {
                Win32Exception error = new Win32Exception();
                this.LogInfo("Error setting new position for window: " + error);
            }
        }

        /// <summary>
        /// The zero offsets leave the highlight exactly at DockingAnimationBounds; it is drawn with
        /// the RegionSnapping focus type.
        /// </summary>
        private void HighlightCurrentDockingRegion(ScreenRegion screenRegion)
        {
            Rect highlightBounds;
            Rect animationBounds = screenRegion.DockingAnimationBounds;
                highlightBounds = new Rect(
                    new Point(animationBounds.Left - 0,
                    screenRegion.DockingAnimationBounds.Top - 0),
                    new Size(screenRegion.DockingAnimationBounds.Width + 0,
                        screenRegion.DockingAnimationBounds.Height + 0));

            _highlightDisplay.Highlight(highlightBounds, null, FocusType.RegionSnapping);
        }

        /// <summary>
        /// A window counts as dockable only when its style includes the maximize box bit; windows
        /// without it can be dragged but never docked.
        /// </summary>
        private bool IsValidDockingWindow(IntPtr windowHandle)
        {
            int windowStyle = _user32.GetWindowLong(windowHandle, (int)WindowLongFlags.GWL_STYLE);
            if ((windowStyle & ((int)WindowStyles.WS_MAXIMIZEBOX)) != ((int)WindowStyles.WS_MAXIMIZEBOX))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Docks only when the move points within 30 degrees of the direction from the screen
        /// center toward the region's center.
        /// </summary>
        private bool ShouldDockTo(ScreenRegion screenRegion, Vector2 touchpadDeltaVec)
        {
            // The direction is measured from the screen center, so a region is judged by where it
            // lies relative to the middle of the eye tracking screen, not to the window.
            Vector2 eyeTrackingScreenBoundsCenter = this._eyeTrackingScreenBoundsProvider.ScreenBounds.Center.ToNewVector2();

            Point regionCenter = screenRegion.InteractorHighlightBounds.Center();
            Vector2 regionVec = new Vector2(regionCenter.X, regionCenter.Y);

            Vector2 directionVec = Vector2.Subtract(regionVec, eyeTrackingScreenBoundsCenter);

            directionVec.Normalize();
            touchpadDeltaVec.Normalize();
            // Example: a region straight right of center gives direction (1, 0). A move of (10, 3)
            // gives a dot product of about 0.958, an angle near 16.7 degrees, which docks. A move
            // of (10, 10) gives 45 degrees and does not.
            double dotProduct = Vector2.Dot(directionVec, touchpadDeltaVec);
            // If rounding pushes the dot product above 1, Math.Acos returns NaN and the comparison
            // below is false.
            double acosValueRad = Math.Acos(dotProduct);
            double acosValueDegress = acosValueRad / Math.PI * 180;
            if (acosValueDegress < 30)
            {
                return true;
            }

            return false;
        }
    }
}
