/*
 * Waits for a one-finger hold on the touchpad, then picks the top-level window under the gaze
 * fixation point. If that window passes a series of position, style, class and visibility checks,
 * it is handed to a new WindowSelectedForMoveState. Before the handover, a maximized window is
 * sent a restore command, the move state's screen overlay is activated and brought to the
 * foreground, and the gazed window is passed to the foreground window manager. Any other touchpad
 * state, or a gaze that lands on no usable window, leaves this state in place.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core.ForegroundManager;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.TouchEmulation;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.WindowInteraction
{
    public class NoWindowSelectedState : IWindowInteractionState
    {
        private const uint GA_ROOT = 2;
        /// <summary>
        /// The value is negative, so Inflate shrinks the screen bounds, and a window that only
        /// touches the edge of the tracked screen is rejected.
        /// </summary>
        private const double ScreenBoundsInflation = -10d;
        private const long NoRedirectionBitmapExStyle = 0x200000L;
        private const long GroupStyle = 0x20000L;
        private const long PopupStyle = 0x80000000L;

        private readonly IWindowInteractionStateFactory _windowInteractionStateFactory;
        private readonly User32Facade _user32;
        private readonly IGazeManager _gazeManager;
        private readonly IForegroundWindowManager _foregroundWindowManager;
        private readonly INativeWindowUtils _nativeWindowUtils;
        private readonly IEyeTrackingScreenBoundsProvider _eyeTrackingScreenBoundsProvider;

        public NoWindowSelectedState(IWindowInteractionStateFactory windowInteractionStateFactory, User32Facade user32, IGazeManager gazeManager, 
            IForegroundWindowManager foregroundWindowManager, INativeWindowUtils nativeWindowUtils, IEyeTrackingScreenBoundsProvider eyeTrackingScreenBoundsProvider)
        {
            this._windowInteractionStateFactory = windowInteractionStateFactory;
            this._user32 = user32;
            this._gazeManager = gazeManager;
            this._foregroundWindowManager = foregroundWindowManager;
            this._nativeWindowUtils = nativeWindowUtils;
            this._eyeTrackingScreenBoundsProvider = eyeTrackingScreenBoundsProvider;
        }

        /// <summary>
        /// Returns the state that should be current after this touchpad change: either this
        /// instance or a newly created move state with SelectedWindow already set.
        /// </summary>
        public IWindowInteractionState Update(TouchPadStateChangedEventArgs touchPadStateChangedEventArgs)
        {
            if (touchPadStateChangedEventArgs.NewState is OneFingerHeldState)
            {
                var gazedWindow = GetGazedWindow(_gazeManager.GetSuggestedFixationPoint());
                if (gazedWindow == IntPtr.Zero)
                {
                    return this;
                }

                if (!IsValidWindow(gazedWindow))
                {
                    return this;
                }

                // A maximized window is asked to restore before it is selected. The message is
                // posted, so the restore is carried out asynchronously by the window.
                IsMaximizedWindow(gazedWindow);
                var windowSelectedForMoveState = _windowInteractionStateFactory.Create<WindowSelectedForMoveState>();
                windowSelectedForMoveState.SelectedWindow = gazedWindow;
                // The overlay handle comes from the new move state and is made the foreground
                // window. After that, the gazed window itself is passed to the foreground window
                // manager.
                var overlayWindow = windowSelectedForMoveState.ActivateScreenOverlay();
                var pvParam = 0;
                _user32.SystemParametersInfo(0x2000, 0, ref pvParam, 0);
                _user32.SetForegroundWindow(overlayWindow);
                _foregroundWindowManager.ForegroundWindow(gazedWindow);
                return windowSelectedForMoveState;
            }

            return this;
        }

        private void IsMaximizedWindow(IntPtr windowHandle)
        {
            var isMaximized = _nativeWindowUtils.IsZoomed(windowHandle);
            if (isMaximized)
            {
                this._user32.PostMessage(windowHandle, (uint) WindowMessages.WM_SYSCOMMAND, (IntPtr) SysCommandIds.SC_RESTORE, new IntPtr());
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: a non-zero handle, a non-empty
        /// window rectangle, overlap with the shrunk screen bounds, no NoRedirectionBitmapExStyle
        /// bit, at least one of the GroupStyle or PopupStyle bits, and finally class name, taskbar,
        /// visibility and enabled state.
        /// </summary>
        private bool IsValidWindow(IntPtr windowHandle)
        {
            if (windowHandle == IntPtr.Zero)
            {
                return false;
            }
            var windowRect = NativeWindowUtils.GetWindowRect(windowHandle);
            if (windowRect == Rect.Empty)
            {
                return false;
            }
            var screenBounds = _eyeTrackingScreenBoundsProvider.ScreenBounds;
            screenBounds.Inflate(ScreenBoundsInflation, ScreenBoundsInflation);
            if (!screenBounds.IntersectsWith((Tobii.EyeX.Common.Mathematics.Rectangle)windowRect))
            {
                return false;
            }
            var classesToIgnore = new System.Collections.Generic.HashSet<string> { "WorkerW", "Progman", "Shell_Tra" };
            var winLong = _user32.GetWindowLong(windowHandle, (int)GetWindowLongFlags.GWL_STYLE);
            var winLongExtended = _user32.GetWindowLong(windowHandle, (int)GetWindowLongFlags.GWL_EXSTYLE);
            var isClickThrough = (winLongExtended & NoRedirectionBitmapExStyle) == NoRedirectionBitmapExStyle;
            if (isClickThrough)
            {
                return false;
            }
            var isOverlapped = (winLong & GroupStyle) == GroupStyle ||
                (winLong & PopupStyle) == PopupStyle;
            if (!isOverlapped)
            {
                return false;
            }
            // The class name is read with a length limit of 10 and compared exactly against the
            // ignore set, so each entry must match the text as it is returned under that limit.
            var buff = new System.Text.StringBuilder();
            _user32.GetClassName(windowHandle, buff, 10);
            var classname = buff.ToString();
            var isClassNameIgnored = classesToIgnore.Contains(classname);
            if (isClassNameIgnored || NativeWindowUtils.IsTaskBar(windowHandle) || !_user32.IsWindowVisible(windowHandle) || !_user32.IsWindowEnabled(windowHandle))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// WindowFromPoint may return a child window, and GA_ROOT climbs to its root. When that
        /// lookup yields zero, the original handle is kept, which may itself be zero.
        /// </summary>
        private IntPtr GetGazedWindow(Vector2 gazePoint)
        {
            var gazedWindow = _user32.WindowFromPoint(gazePoint.ToWin32Point());
            var ancestorWindow = _user32.GetAncestor(gazedWindow, GA_ROOT);
            if (ancestorWindow != IntPtr.Zero)
            {
                gazedWindow = ancestorWindow;
            }
            return gazedWindow;
        }
    }
}
