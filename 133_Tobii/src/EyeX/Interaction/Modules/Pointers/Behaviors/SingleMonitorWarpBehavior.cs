using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Gaze;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Moves the pointer to the gaze point on the eye-tracked screen when it is farther from the gaze than the
    /// warp activation distance; gaze up to the error margin outside the screen still counts. With its shortcut
    /// it can click where the pointer landed when the shortcut is released.
    /// </summary>
    public class SingleMonitorWarpBehavior : MonitorWarpBehaviorBase
    {
        private readonly IGazeManager _gazeManager;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IMouseEmulator _mouseEmulator;
        private double _gazeScreenBoundsErrorMargin;
        private double _warpActivationDistanceMillimeters;
        private bool _clickOnRelease;

        protected override string FeatureName => "Single monitor warp";

        public SingleMonitorWarpBehavior(
            IGazeManager gazeManager,
            IEyeTrackingScreenProvider eyeTrackingScreenProvider,
            ICursorPositionManager cursorPositionManager,
            IMouseEmulator mouseEmulator,
            IInputEngine inputEngine,
            IInputAcquisitionProfileWrapper inputAcquisitionProfile,
            ICursorWarper cursorWarper,
            IMouseTriggeredWarpProcessManager mouseTriggeredWarpProcessManager,
            IStatisticsRecorder statisticsRecorder,
            IUserSettings userSettings)
            : base(inputEngine, inputAcquisitionProfile, cursorWarper, mouseTriggeredWarpProcessManager, statisticsRecorder, userSettings)
        {
            _gazeManager = gazeManager;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _cursorPositionManager = cursorPositionManager;
            _mouseEmulator = mouseEmulator;
        }

        protected override CursorWarpTarget GetWarpTarget()
        {
            if (IsSuspended || _gazeManager.IsOld)
            {
                return CursorWarpTarget.Invalid;
            }

            var screen = _eyeTrackingScreenProvider.TrackedScreen();
            var bounds = screen.DeviceBounds;
            var relaxedBounds = Rectangle.Inflate(bounds, bounds.Width * _gazeScreenBoundsErrorMargin, bounds.Height * _gazeScreenBoundsErrorMargin);

            var gazePoint = _gazeManager.GetSuggestedFixationPoint();
            if (!relaxedBounds.Contains(gazePoint))
            {
                return CursorWarpTarget.Invalid;
            }

            var cursorPosition = _cursorPositionManager.CurrentPosition;
            if (!cursorPosition.HasValue)
            {
                return CursorWarpTarget.Invalid;
            }

            var activationDistance = screen.XPixelsFromMillimeters(_warpActivationDistanceMillimeters);
            if ((cursorPosition.Value - gazePoint).Length() < activationDistance)
            {
                return CursorWarpTarget.Invalid;
            }

            // Only a pointer on the eye-tracked screen is warped.
            return new CursorWarpTarget(gazePoint, bounds, relaxedBounds, bounds, true);
        }

        protected override void OnButtonRelease()
        {
            var position = _cursorPositionManager.CurrentPosition;
            if (_clickOnRelease && position.HasValue)
            {
                _mouseEmulator.LeftClick(position.Value, false);
            }
        }

        protected override InputTrigger TriggerFromSetting(IUserSettings userSettings)
        {
            return userSettings.Pointers.SingleMonitorMouseWarp.Trigger;
        }

        protected override string ShortcutFromSetting(IUserSettings userSettings)
        {
            return userSettings.Pointers.SingleMonitorMouseWarp.Shortcut;
        }

        protected override void UpdatePointerSettings(PointersSettings pointerSettings)
        {
            _gazeScreenBoundsErrorMargin = pointerSettings.SingleMonitorMouseWarp.GazeScreenBoundsErrorMargin;
            _warpActivationDistanceMillimeters = pointerSettings.WarpActivationDistanceMillimeters;
            _clickOnRelease = pointerSettings.SingleMonitorMouseWarp.ShouldPerformMouseClickOnRelease;
        }
    }
}
