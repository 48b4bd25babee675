/*
 * Shows a gaze-driven hint while two fingers rest still on the precision touchpad, and moves the
 * cursor to that hint when a one-finger move follows. Gesture events drive the flow. A still
 * two-finger touch hides the cursor, starts the attention model at the cursor, and attaches the
 * gaze, head-rotation and display-attention inputs. A one-finger move then warps and finishes,
 * while lifting all fingers or an exception aborts. Smoothed gaze moves the hint on the tracked
 * screen, and head-rotation samples let the attention model place it on another screen once gaze
 * is stale. Ending detaches the inputs and reveals the cursor.
 */
using System;
using System.Threading.Tasks;
using Castle.Core;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Views;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.Filters;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.Settings;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;
using Tobii.Tech.NETCommon.Threading;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    /// <summary>
    /// Gestures are handled only between OnRun and OnHalt. OnHalt performs the same cleanup as an
    /// aborted warp, so halting mid-warp still reveals the cursor and detaches the inputs.
    /// </summary>
    public class PtpEyeTouchWarpFeature : RunnableBase
    {
        private readonly IUserSettings _settings;
        private readonly IPtpCommunicationFeature _communication;
        private readonly PtpCursorManager _cursorManager;
        private readonly IGazeManager _gazeManager;
        private readonly IEyeTrackingScreenProvider _screenProvider;
        private readonly ITrackingDeviceCapabilityProvider _deviceCapabilityProvider;
        private readonly IAvailabilityStream<HeadRotationData> _headPoseAggregator;
        private readonly InboundEndpoint<HeadRotationData> _headRotationEndpoint;
        private readonly SettingsUpdateHandler _settingsUpdateHandler;
        private readonly IAttentionModel _attentionModel;
        private readonly IEyeTouchVisualization _eyeTouchVisualization;
        /// <summary>
        /// Serializes every call into the visualization, and the checks of _gazePointSubscribed
        /// made next to them, across the gesture, gaze and head-rotation handlers.
        /// </summary>
        private readonly object _visualizationLock;
        private readonly object _processLock = new object();
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly ITimeProvider _timeProvider;
        private readonly IAvailabilityStream<DisplayAttentionData> _displayAttentionStream;
        private readonly InboundEndpoint<DisplayAttentionData> _displayAttentionStreamEndpoint;

        /// <summary>
        /// Stamped each time OneFingerIsDown becomes true, which happens on every TwoFingerStill.
        /// PrepareForWarp compares against it to reject a second still touch within the
        /// double-click time.
        /// </summary>
        private MonotonicTimestamp _lastOneFingerStartTimestamp;
        /// <summary>
        /// Time of the last gaze sample. Gaps longer than _lastGazePointThresholdMs restart the
        /// smoothing filter, and Process stays idle while gaze is newer than that threshold.
        /// </summary>
        private MonotonicTimestamp _lastGazePointTimestamp;
        private TimeSpan _lastGazePointThresholdMs;
        /// <summary>
        /// Null until UpdateSettings has built it. OnGazePointData uses it without a check, so gaze
        /// must only be attached after the first settings update.
        /// </summary>
        private ExponentialSmoothingFilter _exponentialSmoothingfilter;
        private ExponentialSmoothingFilterParams _filterParams;

        /// <summary>
        /// Written by the gesture handler and read from other handlers without a lock, hence
        /// volatile.
        /// </summary>
        private volatile bool _oneFingerIsDown;
        private volatile bool _warping;
        /// <summary>
        /// Screen region last used to place the hint from head pose. It is cleared on prepare and
        /// on every gaze sample, so the next Process shows the hint again even on the same screen.
        /// </summary>
        private IScreenRegion _previousScreenRegion;
        /// <summary>
        /// True only while the gaze handler is attached. It decides whether gaze visualization is
        /// started or stopped, and whether IsOnTrackedScreen can return true.
        /// </summary>
        private bool _gazePointSubscribed;
        public ISuspendable Suspendable { get; set; }

        public PtpEyeTouchWarpFeature(
            IUserSettings settings,
            IPtpCommunicationFeature communication,
            PtpCursorManager cursorManager,
            IGazeManager gazeManager,
            IEyeTrackingScreenProvider screenProvider,
            ITrackingDeviceCapabilityProvider deviceCapabilityProvider,
            IAvailabilityStream<HeadRotationData> headPoseAggregator,
            IAvailabilityStream<DisplayAttentionData> displayAttentionStream,
            IAttentionModel attentionModel,
            IEyeTouchVisualization eyeTouchVisualization,
            IStatisticsRecorder statisticsRecorder,
            ITimeProvider timeProvider)
        {
            // Every dependency is required. A null argument throws NullReferenceException carrying
            // the parameter name.
            _settings = settings ?? throw new NullReferenceException(nameof(settings));
            _communication = communication ?? throw new NullReferenceException(nameof(communication));
            _cursorManager = cursorManager ?? throw new NullReferenceException(nameof(cursorManager));
            _gazeManager = gazeManager ?? throw new NullReferenceException(nameof(gazeManager));
            _screenProvider = screenProvider ?? throw new NullReferenceException(nameof(screenProvider));
            _deviceCapabilityProvider = deviceCapabilityProvider ?? throw new NullReferenceException(nameof(deviceCapabilityProvider));
            _attentionModel = attentionModel ?? throw new NullReferenceException(nameof(attentionModel));
            _headPoseAggregator = headPoseAggregator ?? throw new NullReferenceException(nameof(headPoseAggregator));
            _eyeTouchVisualization = eyeTouchVisualization ?? throw new NullReferenceException(nameof(eyeTouchVisualization));
            _statisticsRecorder = statisticsRecorder ?? throw new NullReferenceException(nameof(statisticsRecorder));
            _timeProvider = timeProvider ?? throw new NullReferenceException(nameof(timeProvider));
            _displayAttentionStream = displayAttentionStream ?? throw new NullReferenceException(nameof(displayAttentionStream));
            // Both endpoints are created once here, then attached and detached for each warp by
            // SubscribeToStreams and UnsubscribeToStreams.
            _displayAttentionStreamEndpoint = new InboundEndpoint<DisplayAttentionData>(new DirectInvocationExecutor(), OnDisplayAttentionChanged);
            _headRotationEndpoint = new InboundEndpoint<HeadRotationData>(new DirectInvocationExecutor(), OnAggregatedHeadRotation);

            // UpdateSettings is the callback that fills the gaze threshold and builds the
            // smoothing filter.
            _settingsUpdateHandler = new SettingsUpdateHandler(_settings, UpdateSettings);
            _visualizationLock = new object();
        }

        private Task UpdateSettings(IUserSettings obj)
        {
            _lastGazePointThresholdMs = TimeSpan.FromMilliseconds(_settings.PrecisionTouchpad.EyeTouchWarp.LastGazePointThresholdMs);

            var minAlpha = _settings.PrecisionTouchpad.EyeTouchWarp.SmoothingFilterMinAlphaValue;
            var maxAlpha = _settings.PrecisionTouchpad.EyeTouchWarp.SmoothingFilterMaxAlphaValue;
            var cutOffDistance = _settings.PrecisionTouchpad.EyeTouchWarp.SmoothingFilterCutDistanceInPixels;
            // The values 0.2, 0.9 and 0.2 are fixed, beside the configured alphas. The cut
            // distance is configured in millimetres and converted with the tracked screen's
            // horizontal pixel density, so 10 mm at 4 px per mm becomes 40 px.
            var newFilterParams = new ExponentialSmoothingFilterParams(
                                minAlpha,
                                maxAlpha,
                                0.2,
                                _screenProvider.TrackedScreen().XPixelsFromMillimeters(cutOffDistance), 0.9, 0.2);

            // Rebuilding discards the filter's state, so it happens only on the first call or when
            // the new parameters differ by Equals.
            if (_filterParams == null || !_filterParams.Equals(newFilterParams))
            {
                UpdateSmoothingFilter(newFilterParams);
            }
            return Task.CompletedTask;
        }

        protected override string FeatureName => "PTP eye touch warp";

        public bool OneFingerIsDown
        {
            get
            {
                return _oneFingerIsDown;
            }

            // Only a true assignment stamps the time. Setting false keeps the last start timestamp
            // for the double-click check.
            private set
            {
                _oneFingerIsDown = value;

                if (_oneFingerIsDown)
                {
                    _lastOneFingerStartTimestamp = _timeProvider.Timestamp;
                }
            }
        }

        private bool Warping
        {
            get
            {
                return _warping;
            }

            set
            {
                _warping = value;
            }
        }

        protected override Task OnRun()
        {
            this.LogInfo(FeatureName + ": OnRun");

            // The visualization is initialized before the gesture handler is attached, so no
            // gesture can reach it earlier.
            lock (_visualizationLock)
            {
                _eyeTouchVisualization?.Initialize();
            }

            _communication.GestureDetected += CommunicationOnGestureDetected;
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            this.LogInfo(FeatureName + ": OnHalt");

            // Detaching the gesture handler first stops new gestures from re-arming the warp while
            // the cleanup runs.
            _communication.GestureDetected -= CommunicationOnGestureDetected;
            Warping = false;
            _cursorManager.RevealCursorAndRestorePosition();
            DisposeCursorPreview();
            UnsubscribeToStreams();
            return Task.CompletedTask;
        }

        private void CommunicationOnGestureDetected(object sender, GestureEventArgs args)
        {
            try
            {
                this.LogInfo($"{FeatureName}: Ptp EyeTouch Gesture type detected : {args.Gesture}");
                
                // TwoFingerStill arms the warp, OneFingerMove completes it only when armed, and
                // AllFingerEnd cancels it. Other gestures are ignored.
                switch (args.Gesture)
                {
                    case GestureType.TwoFingerStill:
                        Warping = PrepareForWarp();
                        // This is set even when PrepareForWarp fails, so repeated still touches
                        // keep renewing the double-click window. With a 500 ms double-click time
                        // and touches at 0, 300 and 700 ms, the second is rejected (300 ms) and
                        // restamps, and the third is rejected too (400 ms).
                        OneFingerIsDown = true;
                        break;

                    case GestureType.OneFingerMove:
                        if (Warping)
                        {
                            OneFingerIsDown = false;
                            // The cursor is moved before EndWarp runs with warpAborted false, so
                            // this counts as a finished warp.
                            StartWarp();
                            EndWarp();
                        }

                        break;

                    case GestureType.AllFingerEnd:
                        // Passes the current Warping as warpAborted. Lifting all fingers while
                        // armed is recorded as an abort; when not armed, only the cursor reveal
                        // runs.
                        EndWarp(Warping);
                        break;
                }
            }
            catch (Exception e)
            {
                this.LogError(e.Message);
                // Any exception ends an armed warp as aborted, so the cursor reveal and the input
                // detaching still happen.
                EndWarp(Warping);
            }
        }

        private void StartWarp()
        {
            lock (_visualizationLock)
            {
                if (_eyeTouchVisualization != null)
                {
                    // LastVisualizationPoint is in DIU and is converted with the tracked screen
                    // before the cursor moves. Statistics record both point pairs truncated to
                    // int.
                    var screenPos = new Vector2(_eyeTouchVisualization.LastVisualizationPoint.X, _eyeTouchVisualization.LastVisualizationPoint.Y);
                    var pixelPoint = _screenProvider.TrackedScreen().DiuToPixel(screenPos);
                    _cursorManager.MoveCursorTo(pixelPoint);

                    this.LogInfo($"{FeatureName}: Warp to: {pixelPoint}");
                    _statisticsRecorder.Record("eyetouch.ptp.activated.warp",
                        new object[]
                        {
                            (int)_eyeTouchVisualization.LastVisualizationPoint.X,
                            (int)_eyeTouchVisualization.LastVisualizationPoint.Y,
                            (int)pixelPoint.X,
                            (int)pixelPoint.Y,
                        });
                }
            }
        }

        private void EndWarp(bool warpAborted = false)
        {
            // Logging, statistics and teardown run only for an armed warp, while
            // RevealCursorAndRestorePosition below runs on every call.
            if (Warping)
            {
                Warping = false;
                
                this.LogInfo($"{FeatureName}: Warp Deactivated: {(warpAborted ? "Aborted" : "Finished")}");
                _statisticsRecorder.Record("eyetouch.ptp.deactivated.warp", new object[] { !warpAborted });
                
                // Must come before UnsubscribeToStreams. Unsubscribing clears
                // _gazePointSubscribed, and DisposeCursorPreview needs that flag to stop the gaze
                // visualization.
                DisposeCursorPreview();
                UnsubscribeToStreams();
            }
            _cursorManager.RevealCursorAndRestorePosition();
        }

        private void DisposeCursorPreview()
        {
            lock (_visualizationLock)
            {
                // Gaze visualization is stopped only if gaze was attached and could have started
                // it. Hide runs regardless.
                if (_gazePointSubscribed)
                {
                    this.LogInfo(FeatureName + ": Stop Gaze Visualization");
                    _eyeTouchVisualization?.StopGazeVisualization();
                }

                _eyeTouchVisualization?.Hide();
            }
        }

        private bool PrepareForWarp()
        {
            // Rejects a still touch that follows the previous TwoFingerStill within the system
            // double-click time, so nothing is attached and the cursor stays visible.
            if ((_timeProvider.Timestamp - _lastOneFingerStartTimestamp).TotalMilliseconds < MouseControlPanel.GetDoubleClickTime())
            {
                this.LogInfo($"{FeatureName}: Double click detected ({_timeProvider.Timestamp} - {_lastOneFingerStartTimestamp}");
                return false;
            }

            var currentPosition = _cursorManager.CursorCurrentPosition;
            if (!currentPosition.HasValue)
            {
                this.LogError(FeatureName + ": Current cursor position not found.");
                return false;
            }

            // Clearing the region makes the first successful Process show the hint, even on the
            // screen it used last time.
            _previousScreenRegion = null;
            SubscribeToStreams();
            _attentionModel.Begin(currentPosition.Value);

            lock (_visualizationLock)
            {
                // Gaze visualization needs gaze data. Without gaze capability, only the head-pose
                // path in Process can show the hint.
                if (_gazePointSubscribed)
                {
                    if (_eyeTouchVisualization.IsRunning)
                    {
                        this.LogInfo(FeatureName + ": Continue Gaze Visualization");
                        _eyeTouchVisualization?.ContinueGazeVisualization();
                    }
                    else
                    {
                        this.LogInfo(FeatureName + ": Start Gaze Visualization");
                        _eyeTouchVisualization?.StartGazeVisualization();
                    }
                }
            }

            // The cursor is hidden only on success. Every failed prepare returns before touching
            // the cursor or the inputs.
            _cursorManager.HideCursor();
            return true;
        }

        private void SubscribeToStreams()
        {
            // Gaze is attached only when the device reports gaze capability. Head rotation and
            // display attention are always attached.
            if (_deviceCapabilityProvider.AvailableDeviceCapability.HasFlag(Settings.AvailabilityControl.ConstraintAttributes.DeviceCapability.Gaze))
            {
                _gazeManager.LightlyFilteredData += OnGazePointData;
                _gazePointSubscribed = true;
            }

            _headPoseAggregator.Publisher.Attach(_headRotationEndpoint);
            _displayAttentionStream.Publisher.Attach(_displayAttentionStreamEndpoint);
        }

        private void UnsubscribeToStreams()
        {
            // Detaching is unconditional. Removing an event handler that was never added has no
            // effect.
            _gazePointSubscribed = false;
            _gazeManager.LightlyFilteredData -= OnGazePointData;

            _displayAttentionStream.Publisher.Detach(_displayAttentionStreamEndpoint);
            _headPoseAggregator.Publisher.Detach(_headRotationEndpoint);
        }

        private void OnGazePointData(object sender, FilteredCombinedAdvancedGazeData streamData)
        {
            var screenPos = streamData.ToScreenSpace(_screenProvider.TrackedScreen().DeviceBounds);
            // Restarts the filter at the raw point after a long gap. With a 200 ms threshold, a
            // sample arriving 350 ms after the previous one restarts it, while one arriving after
            // 50 ms is smoothed in.
            if (_timeProvider.Timestamp - _lastGazePointTimestamp > _lastGazePointThresholdMs)
            {
                _exponentialSmoothingfilter.Restart(new Vector2(screenPos.X, screenPos.Y));
            }
            else
            {
                _exponentialSmoothingfilter.AddUnfilteredGazePoint(streamData.Timestamp.Value, new Vector2(screenPos.X, screenPos.Y));
            }

            _lastGazePointTimestamp = _timeProvider.Timestamp;
            var filteredPoint = _exponentialSmoothingfilter.Current;

            var trackedScreen = _screenProvider.TrackedScreen();
            // Filtered points outside the tracked screen's device bounds leave the hint where it
            // is.
            if (trackedScreen.DeviceBounds.Contains(filteredPoint))
            {
                var newPoint = new Vector2(trackedScreen.XPixelToDiu(filteredPoint.X), trackedScreen.YPixelToDiu(filteredPoint.Y));
                lock (_visualizationLock)
                {
                    _eyeTouchVisualization?.MoveTo(newPoint, trackedScreen);
                }
            }

            // Gaze owns the hint now, so the next head-pose placement is treated as a fresh
            // screen.
            _previousScreenRegion = null;
        }

        private Task OnDisplayAttentionChanged(DisplayAttentionData data)
        {
            // A null AttentionScreen passes a null device name to the model.
            _attentionModel.AddAttention(data.AttentionScreen?.DeviceName);
            return Task.CompletedTask;
        }

        private Task OnAggregatedHeadRotation(HeadRotationData rotation)
        {
            _attentionModel.AddRotation(rotation);
            // Process runs through Concurrent.SingleThreadInvoke on _processLock after every
            // rotation sample is added.
            Concurrent.SingleThreadInvoke(_processLock, () => Process());
            return Task.CompletedTask;
        }

        private void Process()
        {
            var status = _attentionModel.Process();
            // Only a model that processed its samples (Ok) may move the hint; any other status
            // skips this sample.
            if (status != AttentionModelStatus.AttentionModelStatusOk)
            {
                return;
            }

            // The head-pose path yields to gaze. It stops when attention is on the tracked screen
            // (possible only with gaze attached) or when a gaze sample arrived within the
            // threshold.
            if (IsOnTrackedScreen() || (_timeProvider.Timestamp - _lastGazePointTimestamp) < _lastGazePointThresholdMs)
            {
                return;
            }

            var currentScreenRegion = _attentionModel.Region;

            // The hint jumps only when the region changes screen, and the first pass after a reset
            // always shows it. It is placed at the centre of that screen's work area in DIU, at
            // light brightness.
            if (!IsRegionOnSameScreen(_previousScreenRegion, currentScreenRegion))
            {
                lock (_visualizationLock)
                {
                    var screen = FindScreenInfo(currentScreenRegion.ScreenId);
                    _eyeTouchVisualization?.ShowAt(screen.PixelToDiu(screen.WorkArea).Center, screen, TouchVisualizationBrightness.Light);
                }
            }

            _previousScreenRegion = currentScreenRegion;
        }

        private bool IsOnTrackedScreen()
        {
            if(!_gazePointSubscribed)
            {
                return false;
            }
            // Matches by prefix: the region's ScreenId must start with the tracked screen's device
            // name.
            return _attentionModel.Region.ScreenId.StartsWith(_screenProvider.TrackedScreen().DeviceName);
        }

        private bool IsRegionOnSameScreen(IScreenRegion preRegion, IScreenRegion newRegion)
        {
            if (preRegion == null || newRegion == null)
            {
                return false;
            }
            // Only the part before the first '_' of the previous id is compared, so "A_1" and
            // "A_2" count as the same screen.
            var previousId = preRegion.ScreenId?.Split('_')[0];

            return newRegion.ScreenId.StartsWith(previousId);
        }

        private ScreenInformation FindScreenInfo(string screenId)
        {
            // Uses the same '_' prefix rule as IsRegionOnSameScreen. An unmatched device name
            // yields default(ScreenInformation).
            var deviceName = screenId?.Split('_')[0];
            var cfg = _screenProvider.Current;
            var idx = cfg.FindScreen(a => String.Compare(a.DeviceName, deviceName, StringComparison.InvariantCulture) == 0);

            if (idx >= 0)
            {
                return cfg.Screens[idx];
            }

            return default(ScreenInformation);
        }

        private void UpdateSmoothingFilter(ExponentialSmoothingFilterParams filterParams)
        {
            // A new filter starts without history, so the next gaze sample seeds it.
            var alphaAlgorithm = new AddaptiveAlphaAlgorithm(filterParams);
            _exponentialSmoothingfilter = new ExponentialSmoothingFilter(alphaAlgorithm);
            _filterParams = filterParams;
        }
    }
}
