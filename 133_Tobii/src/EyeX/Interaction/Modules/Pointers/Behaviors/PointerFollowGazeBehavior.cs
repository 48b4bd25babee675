/*
 * Drives the mouse pointer from a smoothed gaze point and keeps a corona window at wherever the
 * pointer lands, with head movement able to take over. Gaze samples go through an exponential
 * smoothing filter that also receives slow fixation events, while eye-position samples go through
 * an averaging filter whose first result becomes the head reference. Once head displacement from
 * that reference passes a per-axis millimetre threshold, head-only mode starts: gaze stops moving
 * the pointer, which is instead held at the last gaze point shifted by the scaled head offset.
 * OnRun resets this state and subscribes, OnHalt disposes the subscriptions, and all corona window
 * work is queued on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Filters;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Modules.Pointers.UI;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public class PointerFollowGazeBehavior : RunnableBase
    {
        private const double EyeCountReduceFactor = 0.1;
        private readonly IGazeManager _gazeManager;
        private readonly IMouseManager _mouseManager;
        private readonly Dispatcher _dispatcher;
        private readonly IEyePositionProvider _eyePositionManager;
        private readonly IFixationProvider _fixationManager;
        private readonly ExponentialSmoothingFilter _exponentialSmoothingfilter;
        private readonly PointerCoronaWindow _pointerCoronaWindow;

        /// <summary>
        /// Pixel offset that, when non-zero, replaces the head correction in ApplyOffset; set by
        /// head-only mode or accumulated by AdjustOffset.
        /// </summary>
        private Vector2 _forcedOffset = Vector2.Zero;
        /// <summary>
        /// Zero means no reference yet, so the next eye sample in OnNewEyePosition becomes the
        /// reference instead of being compared.
        /// </summary>
        private Vector3 _initialEyePosition;
        private double _headCorrectionMultiplierX;
        private double _headCorrectionMultiplierY;
        private Vector3 _lastHeadOffset;
        /// <summary>
        /// Last smoothed gaze point, kept as the anchor the pointer is shifted from while head-only
        /// mode ignores new gaze.
        /// </summary>
        private Vector2 _lastGazePoint;
        private bool _useHeadPosOnly;
        private int _headThresholdOffsetXMm;
        private int _headThresholdOffsetYMm;
        private double _alpha = EyeCountReduceFactor;
        private EyePositionAverageFilter _eyePositionAverageFilter;
        private IDisposable _eyePositionSubscription;
        private IDisposable _slowFixationSubscription;
        private IDisposable _gazePointSubscription;

        public PointerFollowGazeBehavior(IGazeManager gazeManager, IUserSettings userSettings, IMouseManager mouseManager, Dispatcher dispatcher, IEyePositionProvider eyePositionManager, IFixationProvider fixationManager, IEyeTrackingScreenProvider screenProvider)
        {
            _gazeManager = gazeManager;
            _mouseManager = mouseManager;
            _dispatcher = dispatcher;
            _eyePositionManager = eyePositionManager;
            _fixationManager = fixationManager;

            // The filter must exist before ApplySettings runs, because ApplySettings calls
            // UpdateParams on it.
            _exponentialSmoothingfilter = new ExponentialSmoothingFilter(new AddaptiveAlphaAlgorithm(CreateParamsFrom(userSettings)));
            ApplySettings(userSettings);

            userSettings.SettingsUpdated += (sender, args) => {
                ApplySettings(userSettings);
            };

            _pointerCoronaWindow = new PointerCoronaWindow(screenProvider, dispatcher, userSettings.KeyboardMouseClick.CoronaSize);
        }

        protected override void OnRun()
        {
            // Clearing the reference makes the first eye sample of this run the new baseline;
            // setting the property also queues the Normal colour scheme.
            _forcedOffset = Vector2.Zero;
            _initialEyePosition = Vector3.Zero;
            UseHeadPosOnly = false;

            // A fresh average filter keeps samples from an earlier run out of the new baseline.
            _eyePositionAverageFilter = new EyePositionAverageFilter();
            _eyePositionSubscription = _eyePositionManager.Subscribe(OnNewEyePosition);
            _slowFixationSubscription = _fixationManager.SubscribeToSlowFixations(OnNewSlowFixation);
            _gazePointSubscription = _gazeManager.SubscribeToLightlyFiltered(OnNewGazeData);


            _dispatcher.InvokeAsync(() => _pointerCoronaWindow.Show());
        }

        protected override void OnHalt()
        {
            DisposableHelper.DisposeSafe(ref _gazePointSubscription);
            DisposableHelper.DisposeSafe(ref _slowFixationSubscription);
            DisposableHelper.DisposeSafe(ref _eyePositionSubscription);

            _dispatcher.InvokeAsync(() => _pointerCoronaWindow.Hide());
        }

        public bool UseHeadPosOnly
        {
            get { return _useHeadPosOnly; }
            set
            {
                // The colour change is queued while the flag below is set at once, so the flag can
                // be ahead of the window's look.
                _dispatcher.InvokeAsync(() =>
                {
                    _pointerCoronaWindow.ApplyColorScheme(value ? PointerCoronaWindow.ColorScheme.Frozen : PointerCoronaWindow.ColorScheme.Normal);
                });

                _useHeadPosOnly = value;
            }
        }

        private void ApplySettings(IUserSettings userSettings)
        {
            _exponentialSmoothingfilter.UpdateParams(CreateParamsFrom(userSettings));

            _headCorrectionMultiplierX = userSettings.KeyboardMouseClick.HeadCorrectionMultiplierX;
            _headCorrectionMultiplierY = userSettings.KeyboardMouseClick.HeadCorrectionMultiplierY;

            _headThresholdOffsetXMm = userSettings.KeyboardMouseClick.HeadMovementThresholdXMm;
            _headThresholdOffsetYMm = userSettings.KeyboardMouseClick.HeadMovementThresholdYMm;

            _alpha = userSettings.KeyboardMouseClick.HeadMovementFilterAlpha;
        }

        private ExponentialSmoothingFilterParams CreateParamsFrom(IUserSettings userSettings)
        {
            var block = userSettings.KeyboardMouseClick;
            return new ExponentialSmoothingFilterParams(
                block.MinAlphaValue,
                block.MaxAlphaValue,
                block.IncrementalSpeedWhileFixating,
                block.CutDistanceInPixels,
                block.DegradingDistanceOfCutDistanceInProcent,
                block.DegradingSpeedInProcent);
        }

        private void OnNewSlowFixation(StreamData<FixationData> streamData)
        {
            _exponentialSmoothingfilter.AddNewSlowFixationData(streamData.Data.EventType);
        }

        private void OnNewGazeData(StreamData<GazePointData> streamData)
        {
            // The filter is fed even in head-only mode so its state stays current when gaze
            // control resumes.
            _exponentialSmoothingfilter.AddUnfilteredGazePoint(streamData.Data.Timestamp, new Vector2(streamData.Data.X, streamData.Data.Y));

            if (UseHeadPosOnly) return;

            _lastGazePoint = _exponentialSmoothingfilter.Current;
            MoveTo(_lastGazePoint);
        }

        /// <summary>
        /// As async void, callers don't wait, so moves from gaze and eye callbacks can be in flight
        /// together.
        /// </summary>
        private async void MoveTo(Vector2 target)
        {
            var paddedTarget = ApplyOffset(target);

            var actualNewPos = await _mouseManager.WarpTo(paddedTarget);

            // The corona follows the position WarpTo reports back, not the requested target.
            await _dispatcher.InvokeAsync(() => _pointerCoronaWindow.MoveTo(actualNewPos));
        }

        private void OnNewEyePosition(StreamData<EyePositionData> streamData)
        {
            _eyePositionAverageFilter.AddEyePosition(streamData.Data);

            if (_initialEyePosition == Vector3.Zero)
            {
                _initialEyePosition = _eyePositionAverageFilter.LatestFiltered();
                _lastHeadOffset = Vector3.Zero;
            }
            else
            {
                ApplyNewEyePosition();
            }
        }

        private void ApplyNewEyePosition()
        {
            // Offset is reference minus current, e.g. reference (0, 0, 600) and current (-12, 3,
            // 600) give (12, -3, 0).
            _lastHeadOffset = _initialEyePosition - _eyePositionAverageFilter.LatestFiltered();

            if (UseHeadPosOnly)
            {
                // X is negated and Y is not; with both multipliers 2, offset (12, -3) gives a
                // forced offset of (-24, -6), the same result ApplyOffset's head-correction path
                // would produce.
                _forcedOffset = new Vector2(-(_lastHeadOffset.X * _headCorrectionMultiplierX), _lastHeadOffset.Y * _headCorrectionMultiplierY);
                MoveTo(_lastGazePoint);
            }
            else
            {
                // Comparing squares avoids taking absolute values; e.g. a 10 mm threshold gives
                // 100, and an X offset of 12 gives 144, which switches modes.
                var thresholdXSquared = _headThresholdOffsetXMm * _headThresholdOffsetXMm;
                var thresholdYSquared = _headThresholdOffsetYMm * _headThresholdOffsetYMm;

                // Either axis alone is enough; Y is checked only when X stays within its
                // threshold.
                if (thresholdXSquared < _lastHeadOffset.X * _lastHeadOffset.X)
                {
                    EnableHeadPosControlOnly();
                }
                else if (thresholdYSquared < _lastHeadOffset.Y * _lastHeadOffset.Y)
                {
                    EnableHeadPosControlOnly();
                }
            }
        }

        private void EnableHeadPosControlOnly()
        {
            UseHeadPosOnly = true;
        }

        private Vector2 ApplyOffset(Vector2 gazePosition)
        {
            // A forced offset takes precedence over the head correction, so the two are never
            // added together.
            if (_forcedOffset != Vector2.Zero)
            {
                return new Vector2(gazePosition.X + _forcedOffset.X, gazePosition.Y + _forcedOffset.Y);
            }

            // Without a baseline or a filtered position the raw gaze point is used unchanged.
            if (_initialEyePosition == Vector3.Zero || _eyePositionAverageFilter.LatestFiltered() == Vector3.Zero)
            {
                return gazePosition;
            }

            return new Vector2(gazePosition.X - (_headCorrectionMultiplierX * _lastHeadOffset.X), gazePosition.Y + (_headCorrectionMultiplierY * _lastHeadOffset.Y));
        }

        public void AdjustOffset(int x, int y)
        {
            // Stopping eye-position updates freezes the head offset, so only the manual offset
            // changes from here on.
            _eyePositionSubscription.Dispose();

            // Calls accumulate, e.g. (5, 0) then (0, -3) give (5, -3).
            _forcedOffset = new Vector2(_forcedOffset.X + x, _forcedOffset.Y + y);
            // Only the colour scheme turns Frozen; UseHeadPosOnly is left as is, so while it is
            // false new gaze points still move the pointer with this offset added.
            _dispatcher.InvokeAsync(
                () => _pointerCoronaWindow.ApplyColorScheme(PointerCoronaWindow.ColorScheme.Frozen));

            MoveTo(_lastGazePoint);
        }
    }
}
