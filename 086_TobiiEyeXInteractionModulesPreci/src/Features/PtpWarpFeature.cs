/*
 * Moves the mouse cursor to the user's gaze when one finger rests on the touchpad. A one-finger
 * start from the communication feature arms a delayed invoker for the configured hold time; one-,
 * two- or three-finger movement, or lifting all fingers, cancels it. When it fires,
 * HandleBeginWarp takes the latest lightly filtered gaze, snaps it, and clamps it to the tracked
 * screen. It waits a delay that shrinks as the cursor starts farther from that target, then moves
 * and reveals the cursor, optionally with a touch visualization. Settings are cached in fields
 * kept current by change callbacks, and the millimetre radii are turned into pixels at start and
 * on display changes.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Snapping;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Utils;
using Tobii.EyeX.Interaction.PtpDriverClient;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    public class PtpWarpFeature : RunnableBase
    {
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IUserSettings _settings;
        private readonly IPtpCommunicationFeature _communication;
        private readonly PtpCursorManager _cursorManager;
        private readonly IGazeManager _gazeManager;
        private readonly IEyeTrackingScreenProvider _screenProvider;
        private readonly ISnappingAssistant _snappingAssistant;
        private readonly ISnappingConfigurationProvider _configuration;
        private readonly ITouchVisualization _visualization;

        /// <summary>
        /// Volatile because the waiting loop in WaitDistanceBasedDelay polls it while gesture
        /// events clear it, possibly from another thread.
        /// </summary>
        private volatile bool _oneFingerIsDown;
        /// <summary>
        /// Non-null from the moment a warp is armed until AbortWarp runs. While it is set,
        /// PrepareForWarp arms nothing new, so a touch warps at most once until all fingers lift.
        /// </summary>
        private CancellableDelayedInvoker _warpInitializer = null;

        /// <summary>
        /// Start time of the most recent one-finger touch, used for the double-tap check in
        /// PrepareForWarp.
        /// </summary>
        private DateTimeOffset _lastOneFingerStartTimestamp;

        // Settings values
        private int _extraDistanceBasedDelayMsSetting;
        private bool _visualizationEnabledSetting;
        private int _minDelayRadiusMmSetting;
        private int _maxDelayRadiusMmSetting;

        /// <summary>
        /// Pixel forms of the millimetre radii. WaitDistanceBasedDelay treats the min-delay value
        /// as the outer bound, beyond which there is no wait, and the max-delay value as the inner
        /// bound, within which the full delay applies.
        /// </summary>
        private double _minDelayDistanceThresholdSettingPx;
        private double _maxDelayDistanceThresholdSettingPx;

        public PtpWarpFeature(
            [NotNull] IStatisticsRecorder statisticsRecorder,
            [NotNull] IUserSettings settings,
            [NotNull] IPtpCommunicationFeature communication,
            [NotNull] PtpCursorManager cursorManager,
            IGazeManager gazeManager,
            IEyeTrackingScreenProvider screenProvider,
            ISnappingConfigurationProvider configuration,
            ISnappingAssistant snappingAssistant,
            ITouchVisualization visualization)
        {
            _statisticsRecorder = statisticsRecorder;
            _settings = settings;
            _communication = communication;
            _cursorManager = cursorManager;
            _gazeManager = gazeManager;
            _screenProvider = screenProvider;
            _visualization = visualization;

            _configuration = configuration;
            _snappingAssistant = snappingAssistant;

            // Keeps the cached fields in step with later settings changes; OnRun also reads each
            // value when it starts.
            _settings.RegisterForChangeOf(x => x.PrecisionTouchpad.Warp.ExtraDistanceBasedDelayMs, () => { _extraDistanceBasedDelayMsSetting = _settings.PrecisionTouchpad.Warp.ExtraDistanceBasedDelayMs; });
            _settings.RegisterForChangeOf(x => x.PrecisionTouchpad.Warp.MinDelayRadiusMm, () => { _minDelayRadiusMmSetting = _settings.PrecisionTouchpad.Warp.MinDelayRadiusMm; });
            _settings.RegisterForChangeOf(x => x.PrecisionTouchpad.Warp.MaxDelayRadiusMm, () => { _maxDelayRadiusMmSetting = _settings.PrecisionTouchpad.Warp.MaxDelayRadiusMm; });
            _settings.RegisterForChangeOf(x => x.PrecisionTouchpad.VisualizationEnabled, () => { _visualizationEnabledSetting = _settings.PrecisionTouchpad.VisualizationEnabled; });
        }

        protected override string FeatureName
        {
            get { return "PTP warp"; }
        }

        public bool OneFingerIsDown
        {
            get { return _oneFingerIsDown; }
            // Only a change to down stamps the time; clearing the flag keeps the last start time
            // for the double-tap check.
            private set
            {
                _oneFingerIsDown = value;
                if (_oneFingerIsDown)
                {
                    _lastOneFingerStartTimestamp = DateTimeOffset.UtcNow;
                }
            }
        }

        protected override Task OnRun()
        {
            this.LogInfo("PTP warp feature OnRun");
            _extraDistanceBasedDelayMsSetting = _settings.PrecisionTouchpad.Warp.ExtraDistanceBasedDelayMs;
            _minDelayRadiusMmSetting = _settings.PrecisionTouchpad.Warp.MinDelayRadiusMm;
            _maxDelayRadiusMmSetting = _settings.PrecisionTouchpad.Warp.MaxDelayRadiusMm;
            _visualizationEnabledSetting = _settings.PrecisionTouchpad.VisualizationEnabled;

            if (_visualizationEnabledSetting)
            {
                _visualization.Initialize();
            }

            _communication.GestureDetected += CommunicationOnGestureDetected;
            _screenProvider.TrackedDisplaySettingsChanged += ScreenProviderOnTrackedScreenBoundsChanged;

            // Computes the pixel delay thresholds for the current screen before any warp can need
            // them.
            var trackedScreen = _screenProvider.TrackedScreen();
            SetDelayDistance(ref trackedScreen);
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            this.LogInfo("PTP warp feature OnHalt");
            _communication.GestureDetected -= CommunicationOnGestureDetected;
            _screenProvider.TrackedDisplaySettingsChanged -= ScreenProviderOnTrackedScreenBoundsChanged;
            return Task.CompletedTask;
        }

        private void CommunicationOnGestureDetected(object sender, GestureEventArgs args)
        {
            switch (args.Gesture)
            {
                case GestureType.OneFingerStart:
                    // PrepareForWarp runs before the flag is set, so the timestamp it compares
                    // against is still the previous start's.
                    PrepareForWarp();
                    OneFingerIsDown = true;
                    break;
                case GestureType.OneFingerMove:
                case GestureType.TwoFingerMove:
                case GestureType.ThreeFingerStart:
                    // HandleBeginWarp clears the flag when it finishes, so movement after a warp
                    // attempt no longer calls AbortWarp; the invoker then stays until all fingers
                    // lift.
                    if (OneFingerIsDown)
                    {
                        // Abort warp if we've seen one finger move (before two- or three-finger movement...)
                        // Note: This might lead us to miss a single-finger click gesture, but it should be fine,
                        // since the function of the warp is to snap our intentions together with gaze. 
                        AbortWarp();
                    }
                    break;
                // Lifting the fingers clears the flag first, so a warp already waiting sees the
                // finger gone and stops.
                case GestureType.AllFingerEnd:
                    OneFingerIsDown = false;
                    AbortWarp();
                    break;
            }
        }

        private void AbortWarp()
        {
            // Cancelling stops a pending HandleBeginWarp; clearing the field lets the next
            // one-finger start arm a new warp.
            _warpInitializer?.Cancel();
            _warpInitializer?.Dispose();
            _warpInitializer = null;
        }

        private void PrepareForWarp()
        {
            if (_warpInitializer != null)
            {
                return;
            }

            // Suppresses a warp when this start follows the previous one within the double-click
            // time. For example, with a 500 ms double-click time, a second tap 300 ms after the
            // first does not warp.
            if ((DateTimeOffset.UtcNow - _lastOneFingerStartTimestamp).TotalMilliseconds < MouseControlPanel.GetDoubleClickTime())
            {
                // We aren't ready for warp
                return;
            }

            _warpInitializer = new CancellableDelayedInvoker(HandleBeginWarp, _settings.PrecisionTouchpad.Warp.OneFingerHeldDurationThresholdMs, 10);
            _warpInitializer.Begin();
        }

        private void HandleBeginWarp()
        {
            this.LogDebug("PTP Warp - begin");

            try
            {
                // A sample the gaze manager rejects ends the attempt without moving the cursor.
                var advancedGaze = _gazeManager.LastLightlyFiltered;
                if (!_gazeManager.IsValid(advancedGaze))
                {
                    this.LogDebug("PTP Warp - abort, gaze is old");
                    return;
                }

                var gazePoint = advancedGaze.ToScreenSpace(_screenProvider.TrackedScreen().DeviceBounds);
                // The snapping assistant's result, not the raw gaze point, is what gets clamped
                // and used as the target.
                var targetPosition = _snappingAssistant.GetTargetPosition(gazePoint);

                if (!TryClampPointToScreen(ref targetPosition))
                {
                    this.LogDebug($"PTP Warp - abort, gaze is invalid: {targetPosition} (screen: {_screenProvider.TrackedScreen().DeviceBounds.ToNewRectangle()})");
                    return;
                }

                // Blocks for up to the extra delay and ends early if the finger lifts, so the
                // checks below see the finger state after the wait.
                WaitDistanceBasedDelay(targetPosition);

                if (!OneFingerIsDown)
                {
                    this.LogDebug("PTP Warp - aborted setting cursor pos (finger up)");
                    return;
                }

                if (_cursorManager.IsMouseButtonDown)
                {
                    this.LogDebug("PTP Warp - aborted setting cursor pos (mouse button down)");
                    return;
                }

                this.LogDebug("PTP Warp - set cursor pos");
                var startPosition = _cursorManager.CursorCurrentPosition;
                // Records -1 for both start coordinates when the cursor position is unknown.
                _statisticsRecorder.Record("touchpad.ptp.activation.successful.warp", (int) (startPosition?.X ?? -1), (int) (startPosition?.Y ?? -1), (int) targetPosition.X, (int) targetPosition.Y);

                // Without visualization the cursor moves at once; with it, the move happens
                // asynchronously after the visual appears.
                if (!_visualizationEnabledSetting)
                {
                    _cursorManager.MoveCursorToAndReveal(targetPosition, CursorPositionRestore.Set);
                }
                else
                {
                    ShowCursorAndVisualizationAt(targetPosition);
                }
            }
            finally
            {
                this.LogDebug("PTP Warp - end");
                // Cleared on every exit, including early returns and exceptions, so another warp
                // can be armed only after all fingers lift and AbortWarp clears the invoker.
                OneFingerIsDown = false;
            }
        }

        /// <summary>
        /// The task chain is not awaited, so HandleBeginWarp returns and clears OneFingerIsDown
        /// before the cursor moves. The cursor moves about 80 ms after the visual appears, and the
        /// visual is hidden about 70 ms after that move.
        /// </summary>
        private void ShowCursorAndVisualizationAt(Vector2 targetPosition)
        {
            // The magic numbers are magic
            _visualization.ShowAt(targetPosition, TouchVisualizationType.StartOfEvent);
            // Move cursor a bit after visual has appeared
            Task.Delay(80)
                // Reveal and restore cursor after a bit longer delay
                .ContinueWith(_ => _cursorManager.MoveCursorToAndReveal(targetPosition, CursorPositionRestore.Set))
                // Hide visualization after a bit longer delay
                .ContinueWith(_ => Task.Delay(70).ContinueWith(__ => _visualization.Hide()))
                .Forget();
        }

        private void WaitDistanceBasedDelay(Vector2 targetPosition)
        {
            // If we are starting far from the warp position
            // we can skip the distance based delay completely.
            var currentPosition = _cursorManager.CursorCurrentPosition;
            // An unknown cursor position counts as distance zero, which gives the full delay.
            var distanceFromWarpPosition = currentPosition.HasValue
                                               ? (targetPosition - currentPosition.Value).Length()
                                               : 0.0;

            if (distanceFromWarpPosition > _minDelayDistanceThresholdSettingPx)
            {
                return;
            }

            // Example with an outer threshold of 300 px, an inner threshold of 100 px and a 200 ms
            // extra delay: 350 px away skips the wait, 200 px gives a factor of 1 − 100/200 = 0.5
            // and a 100 ms wait, and 80 px waits the full 200 ms.
            double delayFactor = 1.0;
            if (distanceFromWarpPosition > _maxDelayDistanceThresholdSettingPx)
            {
                // We are somewhere between min and max threshold
                // Interpolate the multiplicative factor towards 0.0
                delayFactor -= (distanceFromWarpPosition - _maxDelayDistanceThresholdSettingPx) /
                               (_minDelayDistanceThresholdSettingPx - _maxDelayDistanceThresholdSettingPx);
            }
            else
            {
                // We are close than max threshold, set the multiplicative dely factor value to max
                delayFactor = 1.0;
            }

            // The scaled delay is truncated to whole milliseconds; a zero or negative result skips
            // the loop.
            var delayEndTime = DateTime.UtcNow.AddMilliseconds((int) (delayFactor * _extraDistanceBasedDelayMsSetting));
            // Polls about every millisecond instead of sleeping once, so a finger lift, which
            // clears OneFingerIsDown, cuts the wait short.
            while (DateTime.UtcNow < delayEndTime && OneFingerIsDown)
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        private bool TryClampPointToScreen(ref Vector2 latestGazePoint)
        {
            // An exactly zero point is rejected before clamping.
            if (latestGazePoint == Vector2.Zero)
            {
                this.LogDebug("PTP Warp - abort, gaze point is zero");
                return false;
            }

            // A false result makes HandleBeginWarp log and abort; the point may be adjusted in
            // place through the ref.
            return new SingleBoundsWithThresholdClamper(
                    _screenProvider.TrackedScreen().DeviceBounds.ToNewRectangle(),
                    _configuration.MaxSnappingDistance,
                    // 20 pixels outside the screen
                    -20.0)
                .TryClamp(ref latestGazePoint);
        }

        private void ScreenProviderOnTrackedScreenBoundsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
        {
            // Copied to a local so it can be passed by ref; the pixel radii are recomputed for the
            // new display.
            var trackedScreen = e.TrackedScreen;
            SetDelayDistance(ref trackedScreen);
        }

        private void SetDelayDistance(ref ScreenInformation trackedScreen)
        {
            // Both radii use the screen's horizontal millimetre-to-pixel conversion, and distances
            // in every direction are compared against that scale.
            _minDelayDistanceThresholdSettingPx = trackedScreen.XPixelsFromMillimeters(_minDelayRadiusMmSetting);
            _maxDelayDistanceThresholdSettingPx = trackedScreen.XPixelsFromMillimeters(_maxDelayRadiusMmSetting);
        }
    }
}
