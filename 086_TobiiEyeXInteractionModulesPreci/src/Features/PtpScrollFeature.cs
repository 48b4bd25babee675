/*
 * Moves the mouse cursor to the gaze point when a two-finger scroll begins on the precision
 * touchpad. Gesture events step a small state machine. TwoFingerStart arms it unless a quiet
 * period is running, each TwoFingerMove may warp the hidden cursor to gaze, and a one-finger move
 * or still touch disarms it and starts a 300 ms quiet period. The warp is skipped when gaze is
 * invalid, zero, off the tracked screen, or within a millimetre-based distance of the cursor. That
 * distance is recomputed whenever the tracked display settings change.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    public class PtpScrollFeature : RunnableBase
    {
        /// <summary>
        /// When we go to this state, we just do nothing at all. This is to gurarantee gesture stability and no
        /// accidental high speed scrolling
        /// </summary>
        private const int QuietTimeBeforeNewScrollIsPossibleMs = 300;

        /// <summary>
        /// To further improve usability, we only do the warp if the gaze fix is x mm or more away from the mouse cursor.
        /// This is because the mouse warp will cause quite irritating double scrolls if the cursor is already near
        /// where we should be scrolling.
        /// </summary>
        private const int MinDistanceBetweenGazeAndCursorBeforeWarpMm = 20;

        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IPtpCommunicationFeature _communication;
        private readonly IGazeManager _gazeManager;
        private readonly PtpCursorManager _cursorManager;
        private readonly IEyeTrackingScreenProvider _screenProvider;

        /// <summary>
        /// Pixel form of the 20 mm minimum distance; at 4 px per mm it is 80 px. It is set in OnRun
        /// and again on every tracked display change.
        /// </summary>
        private double _minDistanceThreshold;

        /// <summary>
        /// Starts as DateTime.MinValue, so the first TwoFingerStart never falls in quiet time.
        /// </summary>
        private DateTime _quietTimeBeforeNextPossibleScroll; // QUIET
        /// <summary>
        /// Stays true across TwoFingerMove events, and only CleanupScrollPosition clears it.
        /// Several moves in one scroll can therefore each attempt a warp, until the cursor is
        /// within the threshold of gaze.
        /// </summary>
        private bool _twoFingerIsDown;                       // PREPARE

        public PtpScrollFeature(
            IStatisticsRecorder statisticsRecorder,
            IPtpCommunicationFeature communication,
            IGazeManager gazeManager,
            PtpCursorManager cursorManager,
            IEyeTrackingScreenProvider screenProvider)
        {
            _statisticsRecorder = statisticsRecorder;
            _communication = communication;
            _gazeManager = gazeManager;
            _cursorManager = cursorManager;
            _screenProvider = screenProvider;
        }

        protected override string FeatureName => "PTP scroll";

        protected override Task OnRun()
        {
            this.LogInfo("PTP scroll feature OnRun");

            _communication.GestureDetected += CommunicationOnGestureDetected;

            // The threshold is computed now from the current tracked screen and again on each
            // TrackedDisplaySettingsChanged.
            _screenProvider.TrackedDisplaySettingsChanged += ScreenProviderOnTrackedScreenBoundsChanged;
            var trackedDisplay = _screenProvider.TrackedScreen();
            SetMinDistanceThreshold(ref trackedDisplay);
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            this.LogInfo("PTP scroll feature OnHalt");

            // Halting restores the cursor and flushes pending touchpad data before the handlers
            // are detached.
            _cursorManager.RevealCursorAndRestorePosition();
            _communication.Flush();

            _communication.GestureDetected -= CommunicationOnGestureDetected;

            _screenProvider.TrackedDisplaySettingsChanged -= ScreenProviderOnTrackedScreenBoundsChanged;
            return Task.CompletedTask;
        }

        private void CommunicationOnGestureDetected(object sender, GestureEventArgs args)
        {
            switch (args.Gesture)
            {
                case GestureType.TwoFingerStart:
                    PrepareScrollPosition();
                    break;

                case GestureType.TwoFingerMove:
                    SetScrollPosition();
                    break;

                case GestureType.OneFingerMove:   // User attempts to navigate mouse via mouse gesture -> We want to restore mouse cursor position
                case GestureType.OneFingerStill:   // Taps and hold -> assume user continues with one finger move. Usually happening with mouse up/down, where mouse cursor is moving
                    CleanupScrollPosition();
                    break;
            }
        }

        private void PrepareScrollPosition() // :: PREPARE
        {
            this.LogDebug("PTP Scroll - prepare");

            // Compared against wall-clock UTC. A start within 300 ms of the last cleanup leaves
            // the feature disarmed and flushes the driver data.
            if (DateTime.UtcNow > _quietTimeBeforeNextPossibleScroll)
            {
                _twoFingerIsDown = true;
            }
            else
            {
                this.LogDebug("PTP Scroll - prepare abort, during quiet time");
                _communication.Flush();
            }
        }

        private void SetScrollPosition()
        {
            try
            {
                this.LogDebug("PTP Scroll - set");

                if (!_twoFingerIsDown)
                {
                    this.LogDebug("PTP Scroll - set abort, fast repeated gesture");
                    return; // We allow for a recovery period after a scroll before doing the next one
                }

                // Takes the last lightly filtered sample instead of waiting for a new one. IsValid
                // decides whether it is usable, and a failure is logged as old gaze.
                var gazeData = _gazeManager.LastLightlyFiltered;

                if (!_gazeManager.IsValid(gazeData))
                {
                    this.LogDebug("PTP Scroll - set abort, gaze is old");
                    return;
                }

                var gazeInScreenPixelSpace = gazeData.ToScreenSpace(_screenProvider.TrackedScreen().DeviceBounds);
                var screenBoundsInPixels = _screenProvider.TrackedScreen().DeviceBounds.ToNewRectangle();

                // A gaze point at exactly (0, 0) is treated as invalid, as is any point outside
                // the tracked screen.
                if (gazeInScreenPixelSpace == Vector2.Zero || !screenBoundsInPixels.Contains(gazeInScreenPixelSpace))
                {
                    this.LogDebug($"PTP Scroll - set abort, gaze is invalid: {gazeInScreenPixelSpace} (screen: {screenBoundsInPixels.ToNewRectangle()})");
                    return;
                }

                var currentPosition = _cursorManager.CursorCurrentPosition;
                if (!currentPosition.HasValue)
                {
                    this.LogDebug("PTP Scroll - set abort, can not access mouse cursor");
                    return;
                }

                // Example with an 80 px threshold and gaze at (500, 300): a cursor at (450, 300)
                // is 50 px away and is left alone, while one at (300, 300) is 200 px away and gets
                // warped.
                if ((gazeInScreenPixelSpace - currentPosition.Value).Length() <= _minDistanceThreshold)
                {
                    this.LogDebug("PTP Scroll - set abort, too close to current pos");
                    return;
                }

                this.LogDebug("PTP Scroll - set, move cursor");

                // Records the cursor position before the move and the gaze target, with -1 if the
                // cursor position cannot be read.
                _statisticsRecorder.Record("touchpad.ptp.activation.successful.scroll",
                    (int) (_cursorManager.CursorCurrentPosition?.X ?? -1),
                    (int) (_cursorManager.CursorCurrentPosition?.Y ?? -1),
                    (int) gazeInScreenPixelSpace.X,
                    (int) gazeInScreenPixelSpace.Y);

                _cursorManager.HideCursor();
                // The cursor is hidden and moved with CursorPositionRestore.TrySet.
                // RevealCursorAndRestorePosition in OnHalt is the counterpart shown here.
                _cursorManager.MoveCursorTo(gazeInScreenPixelSpace, CursorPositionRestore.TrySet);

                _communication.Flush();
            }
            finally
            {
                this.LogDebug("PTP Scroll - set, end");

                // Runs on every exit, including each early return, so a successful warp flushes
                // twice.
                _communication.Flush();
            }
        }

        private void CleanupScrollPosition()
        {
            // A one-finger gesture without an armed scroll does not start a quiet period.
            if (!_twoFingerIsDown)
            {
                return;
            }

            _twoFingerIsDown = false;
            _quietTimeBeforeNextPossibleScroll = DateTime.UtcNow.AddMilliseconds(QuietTimeBeforeNewScrollIsPossibleMs);

            this.LogDebug("PTP Scroll - cleanup");
        }

        private void ScreenProviderOnTrackedScreenBoundsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs args)
        {
            var trackedScreen = args.TrackedScreen;
            SetMinDistanceThreshold(ref trackedScreen);
        }

        private void SetMinDistanceThreshold(ref ScreenInformation trackedScreen)
        {
            // Only the horizontal pixel density is used, so the threshold is a distance in
            // x-pixels applied to the full two-dimensional gap.
            _minDistanceThreshold = trackedScreen.XPixelsFromMillimeters(MinDistanceBetweenGazeAndCursorBeforeWarpMm);
        }
    }
}
