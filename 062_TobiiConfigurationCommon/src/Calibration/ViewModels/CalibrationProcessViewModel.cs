/*
 * Runs an eye-tracker calibration session for a WPF screen. It subscribes to a gaze stream and a
 * calibration command interface, maps each gaze sample to the nearest uncalibrated target, and
 * asks the tracker to collect data for that target once focus settles. A CalibrationStateManager
 * holds the phase and the focus and calibrating flags that every handler reads. UI work goes
 * through the dispatcher as events carrying a TaskCompletionSource; after awaiting it, each method
 * checks the manager's hash so work from a replaced or reset session is dropped. Any non-OK
 * tracker result goes through HandledError, which aborts once and reports a CalibrationResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JetBrains.Annotations;
using Tobii.Configuration.Common.Calibration.PopCalibration;
using Tobii.Configuration.Common.Extensions;
using Tobii.Configuration.Common.Utils;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.DeviceAdapter;
using Tobii.Experience.Streaming.DeviceAdapter.Calibration;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.Calibration;
using Tobii.Tech.NETCommon.TrackingDevice.API.RawGaze;
using Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling;
using Tobii.Tech.NETCommon.TrackingDevice.Config;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Configuration.Common.Calibration.ViewModels
{
    /// <summary>
    /// As an IStep it is driven through Activate, Deactivate, Pause, Resume and Stop. Pause and
    /// Resume are empty here. InitCalibrationProcess starts the actual session and must run after
    /// CalibrationType and ScreenBounds are set.
    /// </summary>
    public class CalibrationProcessViewModel : PropertyChangedBase, IStep
    {
        /// <summary>
        /// Each event starts with an empty handler, so direct calls such as
        /// ConnectionCompleted(this, ...) never meet a null delegate. Events with
        /// CompletionEventArgs hand the view a TaskCompletionSource, and the raising method resumes
        /// only when the view completes it.
        /// </summary>
        public event EventHandler? Activated = (a, b) => { };
        public event EventHandler<CompletionEventArgs<object>> ConnectionCompleted = (a, b) => { };
        public event EventHandler<CompletionEventArgs<object>> AllCalibrationPointsFinished = (a, b) => { };
        public event EventHandler<CompletionEventArgs<object>> ShowCalibrationCompleted = (a, b) => { };
        public event EventHandler ComputingCalibration = (a, b) => { };
        public event EventHandler<int> CalibrationPointLostFocus = (a, b) => { };
        public event EventHandler ComputingCalibrationCompleted = (a, b) => { };
        public event EventHandler<int> CalibrationPointGainedFocus = (a, b) => { };
        public event EventHandler<CompletionEventArgs<int>> CalibrationPointCalibrated = (a, b) => { };
        public event EventHandler StimuliActivated = (a, b) => { };
        public event EventHandler<CompletionEventArgs<CalibrationPoints>> CalibrationPointsSet = (a, b) => { };
        public event EventHandler<CalibrationProcessEventArgs> CalibrationCompleted = (a, b) => { };
        public event EventHandler<CompletionEventArgs<object>> FirstPointCalibrationCompleted = (a, b) => { };
        public event EventHandler<CompletionEventArgs<ResetReason, bool>> ResetCalibration = (a, b) => { };

        /// <summary>
        /// This is the fraction of half the smallest point spacing that becomes the gaze zone
        /// radius in multi-point phases; see SetCalibrationPointsAndUpdateZoneRadius.
        /// </summary>
        private const double RadiusSizeModifier = 0.45;

        private readonly IInvoker _dispatcher;
        private readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;
        private readonly IStreamManager _streamManager;
        private readonly ICommandInterfaceManager _commandInterfaceManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        /// <summary>
        /// The filter smooths the left eye's depth readings before OnGazeData turns them into
        /// ProximityModifier.
        /// </summary>
        private readonly ExponentialSmoothingFilter _proximityFilter = new();
        private readonly CalibrationAssessor _calibrationAssessor;
        private readonly ITimerFactory _timerFactory;
        /// <summary>
        /// In multi-point phases each valid sample restarts a 250 ms gaze-left trigger to
        /// OnGazeTimeout. Quick calibration also restarts an 8 s trigger to OnUserLeft, which
        /// aborts the session.
        /// </summary>
        private readonly TimeSpan GazeLeftInterval = TimeSpan.FromMilliseconds(250);
        private readonly TimeSpan UserLeftInterval = TimeSpan.FromMilliseconds(8000);
        private readonly TimeSpan DebugUserIsPresentInterval = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// Both invokers are re-armed with Reset followed by Trigger on every qualifying sample, so
        /// a run of samples keeps pushing the callback back.
        /// </summary>
        private ThrottledInvoker _gazeLeft;
        private ThrottledInvoker _userLeft;
        private readonly CalibrationStatisticsDataHolder _statisticsData = new();
        /// <summary>
        /// This is null until InitCalibrationProcess runs, and the ! dereferences below depend on
        /// that order. OnBadCalibration replaces it with a new instance.
        /// </summary>
        [CanBeNull] private CalibrationStateManager? _calibrationStateManager;
        private IGazeDataSubscription? _gazeDataSubscription;
        private ICalibrationSubscription? _calibrationSubscription;
        /// <summary>
        /// This holds the current phase's targets. FocusedIndex and CalibrationPointIndex index
        /// into it, and CalibratePointAsync sets each item's Calibrated flag.
        /// </summary>
        private CalibrationPoint[]? _calibrationPoints;
        private CalibrationParameters? _calibrationParameter;
        private Point? _stimuliPosition;
        private double _targetSmallStimuliSize;
        /// <summary>
        /// The previous calibration is fetched only while this is null, so restarts within one view
        /// model reuse the first copy.
        /// </summary>
        private byte[]? _previousCalibration;
        /// <summary>
        /// This is the last valid sample's gaze origin in tracker millimetres. It is recorded with
        /// the per-point statistics.
        /// </summary>
        private Vector3 _gazeOrigin;
        /// <summary>
        /// This is true while ComputeAndSetCalibrationAsync runs. SafeDisposeOfTracker polls it so
        /// subscriptions are not disposed in the middle of a compute.
        /// </summary>
        private bool _computing;

        public CalibrationProcessViewModel(IInvoker dispatcher, IStatisticsRecorder statisticsRecorder, CalibrationAssessor calibrationAssessor, ITemporaryDeviceAccessor temporaryDeviceAccessor, ICommandInterfaceManager commandInterfaceManager, IStreamManager streamManager, ITimerFactory timerFactory)
        {
            _dispatcher = dispatcher;
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
            _streamManager = streamManager;
            _commandInterfaceManager = commandInterfaceManager;
            _statisticsRecorder = statisticsRecorder;
            _calibrationAssessor = calibrationAssessor;
            _timerFactory = timerFactory;
            // Starting at 1.0 leaves the zone radius unscaled until depth data arrives.
            ProximityModifier = 1.0;
            _gazeLeft = new ThrottledInvoker(_timerFactory);
            _userLeft = new ThrottledInvoker(_timerFactory);
        }

        /// <summary>
        /// Before InitCalibrationProcess creates a manager, this reports Init.
        /// </summary>
        public CalibrationState CalibrationState => _calibrationStateManager?.CurrentState ?? CalibrationState.Init;
        public CalibrationType CalibrationType { get; set; }
        public Vector2 GazePosition { get; private set; }
        /// <summary>
        /// This scales normalized point and gaze coordinates into screen units. The zone radius is
        /// computed from it when the points are set, so it must be assigned first.
        /// </summary>
        public Vector2 ScreenBounds { get; set; }
        public bool IsIntegrationTypeBuiltInBase { get; set; }
        public Point? StimuliPosition
        {
            get => _stimuliPosition;
            set => Set(ref _stimuliPosition, value);
        }

        public double TargetSmallStimuliSize 
        {
            get => _targetSmallStimuliSize;
            set => Set(ref _targetSmallStimuliSize, value);
        }

        public bool ShowWelcomeMessage { get; set; }

        /// <summary>
        /// A gaze sample counts as looking at a point only within this distance, times
        /// ProximityModifier, in screen units.
        /// </summary>
        public double ZoneRadiusInDiu { get; private set; }

        /// <summary>
        /// GetClosestIndex multiplies the zone radius by this value. OnGazeData raises it above 1
        /// while the left eye's normalized depth is negative.
        /// </summary>
        public double ProximityModifier { get; private set; }

        /// <summary>
        /// The steps run in this order: a fresh state manager, the first phase's points, the
        /// subscriptions, a hidden cursor, and device info read off the UI thread. The tracker
        /// session is then started without awaiting it. The method is async void, so callers
        /// continue as soon as the device-info task is awaited.
        /// </summary>
        public async void InitCalibrationProcess(CalibrationParameters calibrationParameters)
        {
            _statisticsRecorder.Record("calibration.init");
            _calibrationParameter = calibrationParameters;

            InitCalibrationStateManager();

            // SetCalibrationPointsAndUpdateZoneRadius is async void and is not awaited. It
            // finishes its bookkeeping only after the view completes CalibrationPointsSet.
            SetCalibrationPointsAndUpdateZoneRadius(_calibrationStateManager!.GetCalibrationPoints());

            // StartTracking creates _calibrationSubscription, which StartCalibrationAsync and
            // every later tracker call depend on.
            StartTracking();

            Mouse.OverrideCursor = Cursors.None;

            // The device query runs on a thread-pool task, so a slow first tracker call does not
            // block the UI thread. Only a non-empty platform type and serial number are recorded.
            await Task.Run(() =>
            {
                _temporaryDeviceAccessor.Devices.Device.GetDeviceInfo(out var deviceInfo);

                var trackerType = deviceInfo?.PlatformType;
                if (!string.IsNullOrEmpty(trackerType))
                {
                    _statisticsRecorder.Record("calibration.info.eyetracker.platformtype", trackerType);
                }

                var trackerId = deviceInfo?.SerialNumber;
                if (!string.IsNullOrEmpty(trackerId))
                {
                    _statisticsRecorder.SetTrackerId(trackerId);
                }
            });

            // Note: The first eye-tracker call may be a long async call
            StartCalibrationAsync().Forget();

            // Arming the trigger here means a quick calibration that never sees a valid sample
            // still reaches OnUserLeft after UserLeftInterval.
            if(CalibrationType == CalibrationType.QuickCalibration)
            {
                _userLeft.Reset();
                _userLeft.Trigger(OnUserLeft, UserLeftInterval);
            }
        }

        /// <summary>
        /// This asks the calibration subscription to turn a stored calibration blob into points.
        /// Any non-OK result gives null. It needs StartTracking to have created the subscription.
        /// </summary>
        internal ICalibrationPoints GetCalibrationPoints(byte[] calibration)
        {
            if (_calibrationSubscription!.GetCalibrationPoints(calibration, out var calibrationPoints) ==
                ResultCode.OK)
            {
                return calibrationPoints;
            }

            return null;
        }

        /// <summary>
        /// Any device change is reported as ConnectionFailed through HandledError, which aborts the
        /// session and stops tracking unless the session is already aborted.
        /// </summary>
        private void DeviceHandler_Changed(object sender, IInternalDevice device)
        {
            if (!HandledError(ResultCode.ConnectionFailed))
            {
                StopTracking();
            }
        }

        /// <summary>
        /// Guest and quick calibration pass true as the manager's first argument. The points are
        /// rebuilt from the parameters, so every Calibrated flag starts clear on each
        /// reinitialization.
        /// </summary>
        private void InitCalibrationStateManager()
        {
            _calibrationStateManager = new CalibrationStateManager(CalibrationType == CalibrationType.GuestCalibration ||
                                                                   CalibrationType == CalibrationType.QuickCalibration,
            _calibrationParameter!.GetCalibrationPoints().Select(p => new CalibrationPoint(p)).ToArray());

            _calibrationStateManager.ResetAbortedState();
        }

        /// <summary>
        /// The null check makes repeated calls harmless. If the stream subscription is not an
        /// IGazeDataSubscription, the method returns before any handlers are attached and without
        /// creating _calibrationSubscription.
        /// </summary>
        private void StartTracking()
        {
            if (_gazeDataSubscription == null)
            {
                _gazeDataSubscription =
                    _streamManager.Subscribe(StreamType.GazeData, null, null) as IGazeDataSubscription;
                if (_gazeDataSubscription == null)
                {
                    return;
                }

                // These handlers are attached only here and detached only in StopTracking, which
                // keeps them paired with the subscription's lifetime.
                _temporaryDeviceAccessor.Devices.Changed += DeviceHandler_Changed;
                _gazeDataSubscription.Data += OnGazeData;

                _calibrationSubscription =
                    _commandInterfaceManager.Subscribe(CommandInterfaceType.Calibration) as
                        ICalibrationSubscription;
            }
        }

        /// <summary>
        /// Both subscriptions are torn down under the gaze subscription's null check, because
        /// StartTracking creates them together.
        /// </summary>
        private void StopTracking()
        {
            if (_gazeDataSubscription != null)
            {
                _temporaryDeviceAccessor.Devices.Changed -= DeviceHandler_Changed;
                _gazeDataSubscription.Data -= OnGazeData;
                _gazeDataSubscription.Dispose();
                _gazeDataSubscription = null;

                _calibrationSubscription!.Dispose();
                _calibrationSubscription = null;
            }
        }

        /// <summary>
        /// Stop restores the cursor on the UI thread and stops the tracker's calibration. It then
        /// disposes the subscriptions once any running compute has finished.
        /// </summary>
        public void Stop()
        {
            _dispatcher.BeginInvoke(delegate
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            });

            _calibrationSubscription?.Stop();
            SafeDisposeOfTracker();
        }

        public void Resume()
        {
        }

        public void Pause()
        {

        }

        public void Activate()
        {
            Activated?.Invoke(this, null);
        }

        /// <summary>
        /// Unlike Stop, this neither stops the tracker's calibration nor restores the cursor; it
        /// only disposes the subscriptions after any compute.
        /// </summary>
        public void Deactivate()
        {
            SafeDisposeOfTracker();
        }

        /// <summary>
        /// This advances only out of the Init state, so calls made after the first phase has begun
        /// do nothing.
        /// </summary>
        private void FirstPointVisible()
        {
            if (_calibrationStateManager!.IsInInitState)
            {
                ProceedToNextState();
            }
        }

        /// <summary>
        /// This restarts the flow: it stops the tracker session, then TryStartCalibration starts it
        /// again, clears it and reapplies any previous data. After the view completes
        /// ConnectionCompleted, the method leaves Init. A missing subscription counts as
        /// ConnectionFailed and aborts.
        /// </summary>
        private async void ResetAnimationCompleted()
        {
            _statisticsRecorder.Record("calibration.restarted");

            var result = _calibrationSubscription?.Stop() ?? ResultCode.ConnectionFailed;
            if (HandledError(result))
            {
                return;
            }
            if(!TryStartCalibration())
            {
                return;
            }

            var tcs = new TaskCompletionSource<object>();
            _dispatcher.BeginInvoke(delegate
            {
                ConnectionCompleted(this, new CompletionEventArgs<object>(tcs));
            });
            await tcs.Task;

            FirstPointVisible();
        }

        /// <summary>
        /// Unsubscribing first means one bad-calibration signal is handled once per arming;
        /// ProceedToNextState subscribes again. The manager is replaced and the view resets. On the
        /// first bad try of a quick calibration, the tracker session is restarted and whatever
        /// calibration it returns is reported as Success. Every other case restarts the normal flow
        /// through ResetAnimationCompleted.
        /// </summary>
        private async void OnBadCalibration(object sender, EventArgs e)
        {
            this.LogInfo("Bad calibration event fired.");
            _statisticsRecorder.Record("calibration.bad.calibration", _calibrationAssessor.NumberOfBadTries);
            _calibrationAssessor.RestartCalibration -= OnBadCalibration;

            InitCalibrationStateManager();
            ShowWelcomeMessage = false;

            var tcs = new TaskCompletionSource<bool>();
            _dispatcher.BeginInvoke(delegate
            {
                ResetCalibration(this, new CompletionEventArgs<ResetReason, bool>(tcs, ResetReason.BadCalibration));
            });
            await tcs.Task;

            if(_calibrationAssessor.NumberOfBadTries == 1 && CalibrationType == CalibrationType.QuickCalibration)
            {
                ResultCode result = _calibrationSubscription!.Stop();
                if (HandledError(result))
                {
                    return;
                }

                if(!TryStartCalibration())
                {
                    return;
                }
                
                result = _calibrationSubscription!.Start();
                if (HandledError(result))
                {
                    return;
                }

                result = _calibrationSubscription!.GetCalibration(out var calibration);
                if (HandledError(result))
                {
                    return;
                }
                _dispatcher.BeginInvoke(() =>
                {
                    CalibrationCompleted(this, new CalibrationProcessEventArgs(calibration, CalibrationResult.Success));
                });
            }
            else
            {
                ResetAnimationCompleted();
            }
        }

        /// <summary>
        /// Leaving the single-point phase starts the assessor and subscribes to its restart signal
        /// before the manager proceeds. If Proceed returns false, the current points stay in place.
        /// </summary>
        private void ProceedToNextState()
        {
            if (_calibrationStateManager!.IsInSinglePointCalibration)
            {
                _calibrationAssessor.StartEvaluation();
                _calibrationAssessor.RestartCalibration += OnBadCalibration;
            }
            
            if (!_calibrationStateManager.Proceed())
            {
                return;
            }

            SetCalibrationPointsAndUpdateZoneRadius(_calibrationStateManager.GetCalibrationPoints());
        }

        /// <summary>
        /// This waits for the view to finish the first-point animation, clears the calibrating
        /// flag, and then moves to the next phase.
        /// </summary>
        private async void FinalizeFirstPoint()
        {
            var tcs = new TaskCompletionSource<object>();
            _dispatcher.BeginInvoke(delegate
            {
                FirstPointCalibrationCompleted(this, new CompletionEventArgs<object>(tcs));
            });
            await tcs.Task;

            _calibrationStateManager!.StopCalibratingDot();

            ProceedToNextState();
        }

        /// <summary>
        /// The final calibration is read and raised with CalibrationCompleted whatever the result.
        /// Only on Success are per-point precision and bias recorded, left then right for each
        /// point. Two points therefore give four comma-separated invariant-culture values in each
        /// list.
        /// </summary>
        public void ResolveCalibrationCompleted()
        {
            this.LogInfo("ResolveCalibrationCompleted");

            _dispatcher.BeginInvoke(delegate
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            });

            var result = _calibrationSubscription!.GetCalibration(out var calibration);
            if (HandledError(result))
            {
                return;
            }

            // With ResultCode.OK, GetResult gives Success when the blob is not null and
            // AllPointsFailed when it is.
            var errorCode = GetResult(calibration, ResultCode.OK);
            if (errorCode == CalibrationResult.Success)
            {
                result = _calibrationSubscription!.GetCurrentStimulusPoints(out var summaryPoints);
                if (HandledError(result))
                {
                    return;
                }

                var precisions = new List<float>();
                var biases = new List<float>();

                foreach (var p in summaryPoints.Points)
                    {
                    precisions.Add(p.LeftPrecision);
                    precisions.Add(p.RightPrecision);
                    biases.Add(p.LeftBias);
                    biases.Add(p.RightBias);
                }
                _statisticsRecorder.Record("calibration.points.precisions", String.Join(",", precisions.Select(p => p.ToString(CultureInfo.InvariantCulture))));
                _statisticsRecorder.Record("calibration.points.biases", String.Join(",", biases.Select(b => b.ToString(CultureInfo.InvariantCulture))));
            }

            _dispatcher.BeginInvoke(delegate
            {
                CalibrationCompleted(this, new CalibrationProcessEventArgs(calibration, errorCode));
            });
        }

        /// <summary>
        /// This compares every ordered pair of points in screen units and skips each item paired
        /// with itself. With (0.1,0.5) and (0.9,0.5) on 1920x1080 the result is 0.8 * 1920 = 1536.
        /// Fewer than two points leave double.MaxValue.
        /// </summary>
        private double ClosestDistance(CalibrationPoint[] calibrationPoints)
        {
            var currentClosestDistance = double.MaxValue;

            foreach (var itemA in calibrationPoints)
            {
                var pointA = itemA.Point * ScreenBounds;
                foreach (var itemB in calibrationPoints)
                {
                    if (itemA == itemB)
                    {
                        continue;
                    }

                    var pointB = itemB.Point * ScreenBounds;
                    var distance = (pointA - pointB).Length();
                    if (distance < currentClosestDistance)
                    {
                        currentClosestDistance = distance;
                    }
                }
            }

            return currentClosestDistance;
        }

        /// <summary>
        /// Samples are ignored until the manager is ready to calibrate. After that, the method
        /// updates the proximity scale, picks a gaze point from the tracked eyes, re-arms the
        /// timers, and routes the sample by phase.
        /// </summary>
        private void OnGazeData(object sender, GazeData gazeData)
        {
            if (!_calibrationStateManager!.IsReadyToCalibrate)
            {
                return;
            }            

            // Only the left eye's depth is used. A negative Z is negated, capped at 1, smoothed,
            // and mapped to 1 + (0.45/0.2025) * filtered X. A filtered 0.5 gives about 1 + 2.222 *
            // 0.5 = 2.11. A positive Z resets the scale to 1, while zero or an invalid origin
            // leaves it unchanged.
            if (gazeData.Left.GazeOriginValidity == Validity.Valid && gazeData.Left.EyePositionInTrackBoxNormalizedXyz.Z < 0)
            {
                var left = Math.Min(-gazeData.Left.EyePositionInTrackBoxNormalizedXyz.Z, 1.0);
                _proximityFilter.AddNewGazePoint(0.0, new Vector2(left, 0.0), 0.6);
                ProximityModifier =  1.0 + (0.45/0.2025)*_proximityFilter.Current.X;
            }

            else if (gazeData.Left.GazeOriginValidity == Validity.Valid && gazeData.Left.EyePositionInTrackBoxNormalizedXyz.Z > 0)
            {
                ProximityModifier =  1.0;
            }

            // Zero marks "no usable gaze", so any path below that finds nothing leaves the sample
            // to be dropped.
            Vector2 gazePosition = Vector2.Zero;
            _gazeOrigin = Vector3.Zero;

            var leftGazeOrigin = gazeData.Left.GazeOriginFromEyeTrackerMmXyz;
            var rightGazeOrigin = gazeData.Right.GazeOriginFromEyeTrackerMmXyz;

            switch(_calibrationParameter!.TrackedEyes)
            {
                // An eye counts only when its gaze point is Valid, and a zero vector stands for a
                // missing eye. When both eyes count, points and origins are averaged: left
                // (0.4,0.5) and right (0.6,0.5) give (0.5,0.5).
                case TrackedEyes.Both:
                    var left = gazeData.Left.GazePointValidity == Validity.Valid
                        ? gazeData.Left.GazePointOnDisplayNormalizedXy
                        : Vector2.Zero;
                    var right = gazeData.Right.GazePointValidity == Validity.Valid
                        ? gazeData.Right.GazePointOnDisplayNormalizedXy
                        : Vector2.Zero;

                    if (left != Vector2.Zero && right != Vector2.Zero)
                    {
                        gazePosition = new Vector2((left.X + right.X) / 2, (left.Y + right.Y) / 2);
                        _gazeOrigin = new Vector3((leftGazeOrigin.X + rightGazeOrigin.X)/2, (leftGazeOrigin.Y + rightGazeOrigin.Y)/2, (leftGazeOrigin.Z + rightGazeOrigin.Z)/2);
                    }
                    else if (left != Vector2.Zero)
                    {
                        gazePosition = left;
                        _gazeOrigin = leftGazeOrigin;
                    }
                    else if (right != Vector2.Zero)
                    {
                        gazePosition = right;
                        _gazeOrigin = rightGazeOrigin;
                    }
                    break;
                // Single-eye modes take that eye's point and origin without checking validity.
                // Such a sample is dropped below only if its point reads as zero.
                case TrackedEyes.Left:
                    gazePosition = gazeData.Left.GazePointOnDisplayNormalizedXy;
                    _gazeOrigin = leftGazeOrigin;
                    break;
                case TrackedEyes.Right:
                    gazePosition = gazeData.Right.GazePointOnDisplayNormalizedXy;
                    _gazeOrigin = rightGazeOrigin;
                    break;
                default:
                    break;
            }

            // Returning before the timers are re-armed lets a stretch of unusable samples run out
            // the gaze-left and user-left intervals.
            if (gazePosition == Vector2.Zero)
            {
                return;
            }

            // Each usable sample in quick calibration pushes the user-left abort another
            // UserLeftInterval into the future.
            if (CalibrationType == CalibrationType.QuickCalibration)
            {
                _userLeft.Reset();
                _userLeft.Trigger(OnUserLeft, UserLeftInterval);
            }

            _calibrationAssessor.ReceivedValidGazeData();
            // Scaling here puts the gaze in the same screen units as the points in
            // GetClosestIndex.
            gazePosition *= ScreenBounds;
            GazePosition = gazePosition;

            // Multi-point phases choose the target by proximity. The state manager receives the
            // sample's Timestamp.Value divided by 1000.
            if (!_calibrationStateManager.IsInSinglePointCalibration)
            {
                DetermineFocusedCalibrationTarget(gazePosition, gazeData.Timestamp.Value / 1000.0);
                return;
            }

            // In the single-point phase, the first target is used for every usable sample that
            // arrives while no collection is running.
            if (_calibrationStateManager.IsInSinglePointCalibration && !_calibrationStateManager.IsCalibrating)
            {
                UseFirstCalibrationTarget();
            }
        }

        /// <summary>
        /// This re-arms the gaze-left timeout and resolves which point holds focus. It then starts
        /// a collection when a valid focused index differs from the one being calibrated, unless a
        /// collection is already running.
        /// </summary>
        private void DetermineFocusedCalibrationTarget(Vector2 gazePosition, double timestamp)
        {
            _gazeLeft!.Reset();
            _gazeLeft.Trigger(OnGazeTimeout, GazeLeftInterval);

            var newClosestIndex = GetClosestIndex(gazePosition);

            ResolveFocusedCalibrationPoint(newClosestIndex, timestamp);

            if (_calibrationStateManager!.CalibrationPointIndex != _calibrationStateManager.FocusedIndex &&
                _calibrationStateManager.FocusedIndex > -1)
            {
                _calibrationAssessor.ChangedFocus();
                if (!_calibrationStateManager.IsCalibrating)
                {
                    CalibratePointAsync().Forget();
                }
            }
        }

        /// <summary>
        /// This only reports Aborted with no calibration blob. Subscriptions stay open until Stop
        /// or Deactivate.
        /// </summary>
        private void OnUserLeft()
        {
            this.LogInfo("User left during calibration, will abort the calibration now.");
            _statisticsRecorder.Record("calibration.user.left");

            _dispatcher.BeginInvoke(() =>
            {
                CalibrationCompleted(this, new CalibrationProcessEventArgs(null, CalibrationResult.Aborted));
            });
        }

        /// <summary>
        /// Focus is forced to index 0 with timestamp 0, and collection for it starts at once.
        /// </summary>
        private void UseFirstCalibrationTarget()
        {
            _calibrationStateManager!.SetFocusedPoint(0, 0);
            _dispatcher.BeginInvoke(delegate
            {
                CalibrationPointGainedFocus(this, 0);
            });
            CalibratePointAsync().Forget();
        }

        /// <summary>
        /// The same index refreshes its timestamp. A different valid index takes focus only when
        /// WouldItBeSuitableToChange allows it or nothing is focused. A result of -1 keeps the
        /// current focus; OnGazeTimeout clears it instead. Lost and gained events are raised only
        /// for points not yet calibrated.
        /// </summary>
        private void ResolveFocusedCalibrationPoint(int newClosestIndex, double timestamp)
        {
            var currentFocusedIndex = _calibrationStateManager!.FocusedIndex;
            if (currentFocusedIndex == newClosestIndex)
            {
                _calibrationStateManager.SetFocusedPoint(currentFocusedIndex, timestamp);
            }
            else if (newClosestIndex > -1)
            {
                if (_calibrationStateManager!.WouldItBeSuitableToChange(timestamp) || currentFocusedIndex == -1)
                {
                    if (currentFocusedIndex > -1 &&
                        !_calibrationPoints![currentFocusedIndex].Calibrated)
                    {
                        this.LogInfo("Lost focus: " + currentFocusedIndex);
                        _dispatcher.BeginInvoke(delegate
                        {
                            CalibrationPointLostFocus(this, currentFocusedIndex);
                        });
                    }
                    _calibrationStateManager.SetFocusedPoint(newClosestIndex, timestamp);
                    if (newClosestIndex > -1 &&
                        !_calibrationPoints![newClosestIndex].Calibrated)
                    {
                        this.LogInfo("Gained focus: " + newClosestIndex);
                        _dispatcher.BeginInvoke(delegate
                        {
                            CalibrationPointGainedFocus(this, newClosestIndex);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Empty arrays are ignored. The single-point phase uses a radius equal to the larger
        /// screen dimension. Other phases use closest spacing / 2 * 0.45, so 1536 gives 768 * 0.45
        /// = 345.6. The view gets the normalized points, and only after it completes does the
        /// transition finish.
        /// </summary>
        private async void SetCalibrationPointsAndUpdateZoneRadius(CalibrationPoint[] calibrationPoints)
        {
            if (calibrationPoints.Length == 0)
            {
                return;
            }

            _statisticsRecorder.Record("calibration.points.set", calibrationPoints.Length);

            _calibrationPoints = calibrationPoints;

            if (_calibrationStateManager!.IsInSinglePointCalibration)
            {
                ZoneRadiusInDiu = Math.Max(ScreenBounds.X, ScreenBounds.Y);
            }
            else
            {
                var closestDistance = ClosestDistance(_calibrationPoints);
                ZoneRadiusInDiu = ((closestDistance / 2) * RadiusSizeModifier);

                // Marking the transition as started here pairs with TransitionAnimationFinished
                // after the view completes CalibrationPointsSet.
                _calibrationStateManager.TransitionAnimationInitiated();
            }

            // The hash is taken before the await, so a manager replaced during the view's
            // animation causes the rest of the method to be skipped.
            var hash = _calibrationStateManager.GetHashCode();

            var calibration = new CalibrationPoints(_calibrationPoints.Select(i => i.Point).ToArray());

            var tcs = new TaskCompletionSource<object>();
            var args = new CompletionEventArgs<CalibrationPoints>(tcs, calibration);

            _dispatcher.BeginInvoke(delegate
            {
                CalibrationPointsSet(this, args);
            });

            await tcs.Task;

            if (!_calibrationStateManager.VerifyHashCode(hash)) 
            { 
                return; 
            }

            _calibrationStateManager.TransitionAnimationFinished();

            // If a collection was still flagged when the new points took effect, the flag is
            // cleared so the new phase can start its own.
            if (_calibrationStateManager.IsCalibrating)
            {
                _calibrationStateManager.StopCalibratingDot();
            }
        }

        /// <summary>
        /// Calibrated points are skipped. A point qualifies only inside ZoneRadiusInDiu *
        /// ProximityModifier, so radius 345.6 with modifier 1.5 accepts distances under 518.4. Of
        /// the qualifying points, the nearest wins; with none, the result is -1.
        /// </summary>
        private int GetClosestIndex(Vector2 gazePosition)
        {
            var returnIndex = -1;
            var shortestDistance = double.MaxValue;
            for (var i = 0; i < _calibrationPoints!.Length; i++)
            {
                if (_calibrationPoints[i].Calibrated)
                {
                    continue;
                }

                var pointPosition = _calibrationPoints[i].Point * ScreenBounds;
                var distance = (gazePosition - pointPosition).Length();

                if (distance < shortestDistance && distance < ZoneRadiusInDiu*ProximityModifier)
                {
                    shortestDistance = distance;
                    returnIndex = i;
                }
            }

            return returnIndex;
        }

        /// <summary>
        /// The focused index is read before UserIsNotPresent runs, and a lost-focus event goes out
        /// for it if it is still uncalibrated. An InvalidOperationException from this path is
        /// logged as a warning rather than propagated.
        /// </summary>
        private void OnGazeTimeout()
        {
            try
            {
                var currentFocusedIndex = _calibrationStateManager!.FocusedIndex;
                this.LogInfo("Gaze timeout occured reseting focused point " + currentFocusedIndex);
                _calibrationStateManager.UserIsNotPresent();

                if (currentFocusedIndex > -1 && !_calibrationPoints![currentFocusedIndex].Calibrated)
                {
                    _dispatcher.BeginInvoke(delegate
                    {
                        CalibrationPointLostFocus(this, currentFocusedIndex);
                    });
                }
            }
            catch (InvalidOperationException e)
            {
                this.LogWarning("Gaze timeout during calibration", e);
            }
        }

        /// <summary>
        /// Start or continue a calibration session. If supported, the calibration will continue with the user's 
        /// previous calibration data.
        /// </summary>
        /// <returns>False on error</returns>
        private bool TryStartCalibration()
        {
            // For recalibration, the tracker's existing calibration is read before Start and Clear
            // so it can be applied again below. It is fetched only once, so later restarts reuse
            // it.
            if (ShouldImproveCalibration)
            {
                if (_previousCalibration == null)
                {
                    if (HandledError(_calibrationSubscription!.GetCalibration(out _previousCalibration)))
                    {
                        return false;
                    }
                }
            }

            // Start followed by Clear leaves the tracker with no collected points. Each failure
            // aborts through HandledError and returns false.
            if (HandledError(_calibrationSubscription!.Start()))
            {
                return false;
            }

            this.LogInfo("Start calibration complete.");

            var result = _calibrationSubscription.Clear();
            if (HandledError(result))
            {
                return false;
            }

            this.LogInfo("Cleared calibration.");

            if (ShouldImproveCalibration)
            {
                // Missing previous data is not an error: the session continues from an empty
                // calibration and reports true.
                if (_previousCalibration == null)
                {
                    this.LogInfo("Can not improve current calibration as there is no calibration data for current profile");
                    return true;
                }

                result = _calibrationSubscription.SetCalibration(_previousCalibration);
                if (HandledError(result))
                {
                    return false;
                }

                this.LogInfo("Set previous calibration data.");
            }

            return true;
        }

        /// <summary>
        /// Device info is queried on every read, and TryStartCalibration reads this property twice.
        /// It is true only for Recalibration on a generation other than the two listed. A missing
        /// device info yields an empty generation, which also qualifies.
        /// </summary>
        private bool ShouldImproveCalibration
        {
            get
            {
                _temporaryDeviceAccessor.Devices.Device.GetDeviceInfo(out var deviceInfo);
                string? generation = deviceInfo?.Generation ?? string.Empty;
                return CalibrationType == CalibrationType.Recalibration && generation != "G5" && generation != "IS3";
            }
        }

        /// <summary>
        /// The start time feeds the completed-duration statistic. The session is started and the
        /// view completes ConnectionCompleted. The start is recorded, and unless the manager was
        /// replaced meanwhile, the flow leaves Init.
        /// </summary>
        private async Task StartCalibrationAsync()
        {
            _statisticsData.CalibrationStarted = DateTime.UtcNow;
            if (!TryStartCalibration())
            {
                return;
            }

            var hash = _calibrationStateManager!.GetHashCode();

            var tcs = new TaskCompletionSource<object>();
            _dispatcher.BeginInvoke(delegate
            {
                ConnectionCompleted(this, new CompletionEventArgs<object>(tcs));
            });
            await tcs.Task;

            _statisticsRecorder.Record("calibration.started", CalibrationType, ScreenBounds);

            if (!_calibrationStateManager.VerifyHashCode(hash)) 
            {
                return;
            }
            FirstPointVisible();
        }

        /// <summary>
        /// The phase, focused index and target are captured before any await. StartCalibrating
        /// marks a collection as running, so DetermineFocusedCalibrationTarget and OnGazeData start
        /// no second one. StimuliActivated is raised on the calling thread, not through the
        /// dispatcher.
        /// </summary>
        private async Task CalibratePointAsync()
        {
            var currentState = _calibrationStateManager!.CurrentState;
            var focusedPoint = _calibrationStateManager.FocusedIndex;
            var calibrationTarget = _calibrationPoints![focusedPoint];
            
            _calibrationStateManager.StartCalibrating(focusedPoint);

            StimuliActivated(this, null);

            // The calibration may have changed when waiting for the user's saccade to subside
            await Task.Delay(200);        

            this.LogInfo("Waited for saccade to end.");

            // A phase change during the wait abandons this collection without telling the tracker.
            if (currentState != _calibrationStateManager.CurrentState)
            {
                return;
            }

            // The log line after this call treats its return as the point where the tracker has
            // collected enough data for the target.
            var result = _calibrationSubscription!.AddCalibrationPoint(calibrationTarget.Point);
            if (HandledError(result))
            {
                return;
            }          
            
            this.LogInfo("Tracker collected enough data for index " + focusedPoint + ", evaluate result.");

            if (currentState != _calibrationStateManager.CurrentState)
            {
                return;
            }

            // If focus moved while data was collected, the point's samples are removed and the
            // point stays uncalibrated, so it can be collected again.
            if (_calibrationStateManager.FocusChangedDuringCalibration)
            {
                this.LogInfo("Focus changed during calibration. Remove point data.");
                _statisticsRecorder.Record("calibration.point.focus.change", focusedPoint, _gazeOrigin, GazePosition);
                RemoveCalibrationPointAsync(calibrationTarget.Point);
            }
            else
            {
                this.LogInfo("Marking the index, " + focusedPoint + ", as calibrated.");
                _statisticsRecorder.Record("calibration.point.calibrated", focusedPoint, _gazeOrigin, GazePosition);
                calibrationTarget.Calibrated = true;

                _calibrationAssessor.SuccessfullyCalibratedADot();

                // Multi-point phases let the view pop the dot. The method waits for that only when
                // this was the last point, so earlier pops run alongside further collection.
                if (!_calibrationStateManager.IsInSinglePointCalibration)
                {
                    this.LogInfo("Calibration of point completed, pop the dot " + _calibrationStateManager.CalibrationPointIndex);
                    var hash = _calibrationStateManager.GetHashCode();

                    var tcs = new TaskCompletionSource<object>();
                    _dispatcher.BeginInvoke(delegate
                    {
                        CalibrationPointCalibrated(this, new CompletionEventArgs<int>(tcs, focusedPoint));
                    });

                    if (_calibrationPoints.All(x => x.Calibrated))
                    {
                        await tcs.Task;

                        if (!_calibrationStateManager.VerifyHashCode(hash))
                        {
                            return;
                        }

                        if (currentState != _calibrationStateManager.CurrentState)
                        {
                            return;
                        }
                    }
                }

                // Computing starts only once every point in the phase is calibrated. Until then
                // the calibrating flag is cleared so the next focused point can be collected.
                if (_calibrationPoints.All(x => x.Calibrated))
                {
                    await ComputeAndSetCalibrationAsync();
                }
                else
                {
                    _calibrationStateManager.StopCalibratingDot();
                    this.LogInfo("Points remaining before computing calibration: " +
                                         _calibrationPoints.Count(x => !x.Calibrated));
                }
            }
        }

        /// <summary>
        /// _computing stays true for the whole method, so teardown waits for it. Computing events
        /// go out only for phases with more than one point. Quick calibration ignores Compute
        /// errors. The last phase finishes the session, while other phases advance either after a
        /// 700 ms pause or through FinalizeFirstPoint.
        /// </summary>
        private async Task ComputeAndSetCalibrationAsync()
        {
            _computing = true;
            this.LogInfo("Compute and set calibration: starting");
            var calibrationPointCount = _calibrationPoints!.Length;
            if (calibrationPointCount > 1)
            {
                _dispatcher.BeginInvoke(delegate
                {
                    ComputingCalibration(this, null);
                });
            }
            this.LogInfo("Compute and set calibration: computed and set");
            //Compute calibration
            var result = _calibrationSubscription!.Compute();
            if (CalibrationType != CalibrationType.QuickCalibration && HandledError(result))
            {
                _computing = false;
                return;
            }
            if (calibrationPointCount >= 1)     // single-point mode does not show computing state, but we always want to update this UI state
            {
                _dispatcher.BeginInvoke(delegate
                {
                    ComputingCalibrationCompleted(this, null);
                });
            }

            this.LogInfo(string.Format(CultureInfo.CurrentCulture, "Compute and set calibration: checking the current state which is {0} which is {1} the last one", _calibrationStateManager!.CurrentState, _calibrationStateManager.IsCurrentStateTheLast? "": "not"));
            _statisticsRecorder.Record("calibration.compute.set", _calibrationStateManager.CurrentState);

            if (_calibrationStateManager.IsCurrentStateTheLast)
            {
                // For the last phase the order is fixed: mark the manager complete, record the
                // duration, and stop the tracker session. The view finishes its animations before
                // the final calibration is read in ResolveCalibrationCompleted.
                _calibrationStateManager.SetCalibrationCompleted();

                this.LogInfo("Compute and set calibration: the last state, cleaning up things");
                _statisticsData.CalibrationCompleted = DateTime.UtcNow;
                _statisticsRecorder.Record("calibration.completed.duration", _statisticsData.GetCalibrationDuration());

                _calibrationSubscription!.Stop();
                var hash = _calibrationStateManager.GetHashCode();

                var tcs = new TaskCompletionSource<object>();
                _dispatcher.BeginInvoke(delegate
                {
                    AllCalibrationPointsFinished(this, new CompletionEventArgs<object>(tcs));
                });
                await tcs.Task;

                if (!_calibrationStateManager.VerifyHashCode(hash))
                {
                    _computing = false;
                    return;
                }

                // The branching here uses the parameters' CalibrationType, not the CalibrationType
                // property. Guest, recalibration and standalone runs also wait for the view's
                // completed screen.
                if (_calibrationParameter!.CalibrationType == CalibrationType.GuestCalibration ||
                    _calibrationParameter.CalibrationType == CalibrationType.Recalibration ||
                    _calibrationParameter.CalibrationType == CalibrationType.StandaloneCalibration)
                {
                    tcs = new TaskCompletionSource<object>();
                    _dispatcher.BeginInvoke(delegate
                    {
                        ShowCalibrationCompleted(this, new CompletionEventArgs<object>(tcs));
                    });
                    await tcs.Task;

                    if (!_calibrationStateManager.VerifyHashCode(hash))
                    {
                        _computing = false;
                        return;
                    }
                }

                if(_calibrationParameter.CalibrationType == CalibrationType.GuestCalibration)
                {
                    _statisticsRecorder.Record("calibration.guestcalibration.done");
                }
                else if (_calibrationParameter.CalibrationType == CalibrationType.NewProfile)
                {
                    _statisticsRecorder.Record("calibration.newcalibration.done");
                }
                else if(_calibrationParameter.CalibrationType == CalibrationType.Recalibration)
                {
                    _statisticsRecorder.Record("calibration.recalibration.done");
                }

                ResolveCalibrationCompleted();
            }
            else
            {
                // The 700 ms pause runs before the next phase's points are set.
                if (calibrationPointCount > 1)
                {
                    this.LogInfo("Compute and set calibration: not the last state, waiting for animation to complete");
                    await Task.Delay(700);
                    ProceedToNextState();
                }
                else if (calibrationPointCount == 1)
                {
                    this.LogInfo("Compute and set calibration: not the last state, finalize the only point");
                    // FinalizeFirstPoint is async void, so _computing is cleared before it has
                    // finished waiting for the view.
                    FinalizeFirstPoint();
                }
            }

            _computing = false;
            this.LogInfo("Compute and set calibration: done");
        }

        /// <summary>
        /// The tracker's samples for this point are removed, and the calibrating flag is cleared so
        /// the next focused sample can start a fresh collection.
        /// </summary>
        private void RemoveCalibrationPointAsync(Vector2 point)
        {
            this.LogInfo("Removing calibration point.");
            _calibrationSubscription!.RemoveCalibrationPoint(point);
            this.LogInfo("Removing calibration point finished.");

            if (_calibrationStateManager!.IsCalibrating)
            {
                _calibrationStateManager.StopCalibratingDot();
            }
        }

        /// <summary>
        /// This returns false only for OK. Any other code aborts once: AbortCalibration runs only
        /// while a manager exists and is not yet aborted, and later errors just return true.
        /// </summary>
        private bool HandledError(ResultCode errorcode)
        {
            if (errorcode == ResultCode.OK)
            {
                return false;
            }

            this.LogWarning($"Trying to handle error with code: {errorcode}");

            if (_calibrationStateManager != null && !_calibrationStateManager.Aborted)
            {
                AbortCalibration(errorcode);
            }

            return true;
        }

        /// <summary>
        /// The manager is marked aborted. The tracker session and subscriptions are stopped if
        /// tracking is active, and the view is asked to reset with Error, a request that is never
        /// awaited. CalibrationCompleted is queued at Background priority on the application
        /// dispatcher rather than through _dispatcher.
        /// </summary>
        private void AbortCalibration(ResultCode errorcode)
        {
            this.LogInfo($"Abort calibration because of error: {errorcode}");
            ShowWelcomeMessage = false;

            _calibrationStateManager!.AbortCalibration();

            if (_gazeDataSubscription != null)
            {
                _calibrationSubscription!.Stop(); 
                
                StopTracking();
            }

            // With a null blob, ConnectionFailed and NotAvailable give ConnectionError,
            // OperationFailed gives AllPointsFailed, and any other error gives CalibrationError.
            var calibrationResult = GetResult(null, errorcode);

            _dispatcher.BeginInvoke(delegate
            {
                ResetCalibration(this, new CompletionEventArgs<ResetReason, bool>(new TaskCompletionSource<bool>(), ResetReason.Error));
            });

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                CalibrationCompleted(this, new CalibrationProcessEventArgs(null, calibrationResult))
            ));
        }

        /// <summary>
        /// The connection check comes first because connection codes would also pass the
        /// calibration-failure test. NotAvailable gives ConnectionError, OperationFailed with a
        /// null blob gives AllPointsFailed, and OK with a blob gives Success.
        /// </summary>
        private static CalibrationResult GetResult(byte[]? calibration, ResultCode errorCode)
        {
            if (EyeTrackerConnectionFailed(errorCode))
            {
                return CalibrationResult.ConnectionError;
            }

            if (EyeTrackerCalibrationFailed(errorCode))
            {
                return CalibrationResult.CalibrationError;
            }

            if (calibration == null)
            {
                return CalibrationResult.AllPointsFailed;
            }
            return CalibrationResult.Success;
        }

        /// <summary>
        /// The method is async void, so callers return at once. It polls every 700 ms while a
        /// compute runs, then disposes the subscriptions if they still exist.
        /// </summary>
        private async void SafeDisposeOfTracker()
        {
            if (_gazeDataSubscription != null)
            {
                while(_computing)
                {
                    await Task.Delay(700);
                }

                StopTracking();
            }
        }

        /// <summary>
        /// Every non-OK code except OperationFailed counts as a calibration failure.
        /// </summary>
        private static bool EyeTrackerCalibrationFailed(ResultCode errorCode)
        {
            return (errorCode != ResultCode.OK && errorCode != ResultCode.OperationFailed);
        }

        private static bool EyeTrackerConnectionFailed(ResultCode errorCode)
        {
            return errorCode == ResultCode.ConnectionFailed
                   || errorCode == ResultCode.NotAvailable;
        }

        /// <summary>
        /// Both timestamps are taken with DateTime.UtcNow, at session start and at completion of
        /// the last phase.
        /// </summary>
        private class CalibrationStatisticsDataHolder
        {
            public DateTime? CalibrationStarted;
            public DateTime? CalibrationCompleted;

            /// <summary>
            /// The duration is given in whole milliseconds, with the fraction dropped, so 12.3456 s
            /// gives "12345". If either timestamp is missing, the result is an empty string.
            /// </summary>
            public string GetCalibrationDuration()
            {
                if (this.CalibrationStarted.HasValue && this.CalibrationCompleted.HasValue)
                {
                    return ((int)(CalibrationCompleted.Value - CalibrationStarted.Value).TotalMilliseconds)
                        .ToString(CultureInfo.InvariantCulture);
                }
                return "";
            }
        }
    }
}
