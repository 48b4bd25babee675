/*
 * Decides whether the scroll and pinch behaviors are enabled from user settings and the
 * availability controller. When asked to validate for an enabled behavior, it records where that
 * behavior should act. That point is the user's gaze when a valid gaze sample lies on the tracked
 * screen, otherwise the mouse cursor. The validator then stores the window under the point, its
 * bounds and its process name for the behaviors to read.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Touchpad;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class TwoFingerBehaviorValidator : ITwoFingerBehaviorValidator
    {
        private readonly IGazeManager _gazeManager;
        private readonly IUserSettings _userSettings;
        private readonly User32Facade _user32;
        private readonly EyeTrackingScreenManager _eyeTrackingScreenManager;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IAvailabilityController _availabilityController;
        /// <summary>
        /// Built once from the availability controller for the gaze scroll settings, and evaluated
        /// on each BehaviorEnabled call for Scroll.
        /// </summary>
        private readonly Func<bool> _isGazeScrollAvailable;

        public TwoFingerBehaviorValidator(IGazeManager gazeManager, IUserSettings userSettings, User32Facade user32, EyeTrackingScreenManager eyeTrackingScreenManager, ICursorPositionManager cursorPositionManager, IAvailabilityController availabilityController)
        {
            _gazeManager = gazeManager;
            _userSettings = userSettings;
            _user32 = user32;
            _eyeTrackingScreenManager = eyeTrackingScreenManager;
            _cursorPositionManager = cursorPositionManager;
            _availabilityController = availabilityController;
            _isGazeScrollAvailable = _availabilityController.CreateIsEnabledFunc<TouchpadGazeScrollSettings>();
        }

        public Win32Point InjectionPoint { get; private set; }
        public bool InjectionPointIsGaze { get; private set; }
        public IntPtr WindowHandle { get; private set; }
        public Rectangle WindowBounds { get; private set; }
        public string WindowProcessName { get; private set; }
        public Vector2 LastFixation { get; private set; }

        public void ValidateFor(TwoFingerBehavior twoFingerBehavior)
        {
            // For a disabled behavior every property keeps the values from the previous call.
            if (!BehaviorEnabled(twoFingerBehavior))
            {
                return;
            }

            bool pointFromGaze;
            InjectionPoint = GetInjectionPoint(out pointFromGaze);
            InjectionPointIsGaze = pointFromGaze;
            // Win32 WindowFromPoint gives the window under the point; its screen rectangle and
            // owning process id are then queried from that handle.
            WindowHandle = _user32.WindowFromPoint(InjectionPoint);
            var windowWin32Rect = new Win32Rect();
            _user32.GetWindowRect(WindowHandle, ref windowWin32Rect);
            WindowBounds = new Rectangle(windowWin32Rect.Left, windowWin32Rect.Top, windowWin32Rect.Width, windowWin32Rect.Height);
            uint processId;
            _user32.GetWindowThreadProcessId(WindowHandle, out processId);
            var processInfo = ProcessInfo.Create((int)processId);
            // If ProcessInfo.Create returns null, the stored name is null.
            WindowProcessName = processInfo?.Name;
        }

        public bool BehaviorEnabled(TwoFingerBehavior twoFingerBehavior)
        {
            switch (twoFingerBehavior)
            {
                case TwoFingerBehavior.Scroll:
                    // The non-short-circuit & evaluates the availability function even when the
                    // setting is off.
                    return _userSettings.Touchpad.GazeScroll.Enabled & _isGazeScrollAvailable();
                case TwoFingerBehavior.Pinch:
                    // Pinch also requires multi-finger reporting to be enabled.
                    return _userSettings.Touchpad.MultiFingerReportEnabled && _userSettings.Touchpad.TouchpadPinch.Enabled;
                default:
                    // Unknown and any other value count as disabled.
                    return false;
            }
        }

        public bool MultiFingerEnabled()
        {
            return _userSettings.Touchpad.MultiFingerReportEnabled;
        }

        /// <summary>
        /// Prefers the latest lightly filtered gaze sample, converted to screen coordinates within
        /// the tracked screen's device bounds. The sample is used only when it is valid and falls
        /// on that screen, and only then is LastFixation updated.
        /// </summary>
        private Win32Point GetInjectionPoint(out bool pointFromGaze)
        {
            pointFromGaze = false;

            var lastLightlyFiltered = _gazeManager.LastLightlyFiltered;
            if (lastLightlyFiltered != null)
            {
                var gazePoint = lastLightlyFiltered.ToScreenSpace(_eyeTrackingScreenManager.TrackedScreen().DeviceBounds);
                var pointIsOnTrackedScreen = _eyeTrackingScreenManager.TrackedScreenContainsPoint(gazePoint);
                var gazeIsValid = _gazeManager.IsValid(lastLightlyFiltered);

                pointFromGaze = pointIsOnTrackedScreen && gazeIsValid;
                if (pointFromGaze)
                {
                    LastFixation = gazePoint;
                    return new Win32Point((System.Windows.Point)gazePoint);
                }
            }

            // Falls back to the cursor, or (0, 0) if its position is unknown. Coordinates are
            // truncated toward zero, so 812.7 becomes 812.
            var cursorPosition = _cursorPositionManager.CurrentPosition ?? Vector2.Zero;
            return new Win32Point((int) cursorPosition.X, (int) cursorPosition.Y);
        }
    }
}
