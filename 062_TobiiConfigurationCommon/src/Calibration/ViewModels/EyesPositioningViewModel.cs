/*
 * Drives the eye positioning step. Start subscribes to the user-position-guide stream; each sample
 * is posted to the invoker, passed to the parameters calculator and republished as bindable eye
 * size, positions, colors, tilt angle and hint text. Hint changes go through a debounce that
 * counts samples according to the last applied status, and the cannot-track texts appear only
 * after delays that Valid or move samples cancel. Under ClosedIfValidEyePosition the same samples
 * also feed a presence timer that raises MoveForwardEvent at most once. Stop unsubscribes and
 * resets on the invoker, while Cancel, MoveForward and a device change end the step through
 * Completed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Tobii.Configuration.Common.EyePositioning;
using Tobii.Configuration.Common.Localization;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.Common.Utils;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.UserPositionGuide;

namespace Tobii.Configuration.Common.Calibration.ViewModels
{
    public class EyesPositioningViewModel : PropertyChangedBase, IStep
    {
        private readonly IStreamManager _streamManager;
        private readonly ITemporaryDeviceAccessor _temporaryDeviceAccessor;
        private readonly IInvoker _invoker;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IEyesPositioningParametersCalculator _eyesPositioningParametersCalculator;
        private IUserPositionGuideSubscription _userPositionGuideSubscription;
        private Point? _leftEyePosition;
        private Point? _rightEyePosition;
        private SolidColorBrush _backgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#606060"));
        private int _eyeSize;
        private readonly object _lock = new object();
        private int _eyeAngle;
        private string _messageHint;
        private bool _canMoveForward;
        private Color _leftEyeColor;
        private Color _rightEyeColor;
        private Size _validTrackBoxSize;
        /// <summary>
        /// Status whose hint was last applied; it decides which debounce rule a new status goes
        /// through. Starting at CannotTrackEyes means the first samples with no eyes only schedule
        /// a delayed hint.
        /// </summary>
        private EyesPositionStatus _prevEyesPositionStatus = EyesPositionStatus.CannotTrackEyes;
        /// <summary>
        /// Counts invalid samples toward a status change. It is reset to 0 by Valid samples, by
        /// move statuses applied straight away, after the CannotTrackEyes threshold is reached and
        /// by SetCountOfInvalidDataToZero.
        /// </summary>
        private int _countOfInvalidGazeData = 0;
        /// <summary>
        /// Sample counts before a new status replaces the hint: From3To1 for Valid to
        /// CannotTrackEyes, From2To1 for a move status to CannotTrackEyes, and From2To3 for Valid
        /// to a move status.
        /// </summary>
        private const int MaxCountOfInvalidGazeDataFrom3To1 = 49;
        private const int MaxCountOfInvalidGazeDataFrom2To1 = 49;
        private const int MaxCountOfInvalidGazeDataFrom2To3 = 11;
        /// <summary>
        /// A fraction, used as both the width and the height of ValidTrackBoxSize.
        /// </summary>
        private const double ValidTrackBoxXYPlaneInPercent = 0.8;
        /// <summary>
        /// Set once a ConnectionError completion has been raised, so later device changes only stop
        /// tracking; cleared on each connect.
        /// </summary>
        private bool _errorHandled;
        /// <summary>
        /// Set when the 3000 ms delay for a repeated CannotTrackEyes status is scheduled, so only
        /// one such delay is pending until SetCountOfInvalidDataToZero clears it.
        /// </summary>
        private bool _cannotTrackBothEyesTextIsRun = false;
        /// <summary>
        /// Both sources are replaced each time a delayed cannot-track hint is scheduled. Valid and
        /// move samples cancel the current ones, so the hint does not appear once the eyes are
        /// back.
        /// </summary>
        private CancellationTokenSource _cannotTrackBothEyesTextCancellationTokeSource;
        private CancellationToken _cannotTrackBothEyesTextCancellationToken;
        private CancellationTokenSource _cannotTrackBothEyesText2CancellationTokeSource;
        private CancellationToken _cannotTrackBothEyesText2CancellationToken;
        /// <summary>
        /// Presence tracking in the time units of GetAccumulatedPresenceTimeInMs: the start of the
        /// current presence, the first sample of the current absence (0 while eyes are seen), the
        /// first sample overall, and whether the user counts as present.
        /// </summary>
        private long _gazeTimeStamp;
        private long _noGazeTimeStamp;
        private long _startTime;
        private bool _presence;
        /// <summary>
        /// Thresholds for the automatic move forward. Samples during the first InitialTime after
        /// _startTime are ignored, then more than PresenceTime of presence is required, and gaps up
        /// to AbsenceOffset do not break presence.
        /// </summary>
        private const long InitialTime = 6000;
        private const long PresenceTime = 3000;
        private const long AbsenceOffset = 500;
        /// <summary>
        /// Limits MoveForwardEvent to a single raise; nothing in this class clears it.
        /// </summary>
        private bool _triggeredTryToMoveForward;

        public event EventHandler Activated;
        public event EventHandler<CalibrationResult> Completed;
        public event EventHandler MoveForwardEvent;

        public EyesPositioningViewModel(IStreamManager streamManager, ITemporaryDeviceAccessor temporaryDeviceAccessor, IInvoker invoker, IStatisticsRecorder statisticsRecorder, IEyesPositioningParametersCalculator eyesPositioningParametersCalculator)
        {
            LeftEyePosition = null;
            RightEyePosition = null;
            _streamManager = streamManager;
            _temporaryDeviceAccessor = temporaryDeviceAccessor;
            _invoker = invoker;
            _statisticsRecorder = statisticsRecorder;
            _eyesPositioningParametersCalculator = eyesPositioningParametersCalculator;
            SetCountOfInvalidDataToZero();
            CanMoveForward = false;
            ValidTrackBoxSize = new Size(ValidTrackBoxXYPlaneInPercent, ValidTrackBoxXYPlaneInPercent);
            // The sources exist from the start because ProcessUserPositionData cancels them on
            // every Valid or move sample, even before any delayed hint has been scheduled.
            _cannotTrackBothEyesTextCancellationTokeSource = new CancellationTokenSource();
            _cannotTrackBothEyesTextCancellationToken = _cannotTrackBothEyesTextCancellationTokeSource.Token;
            _cannotTrackBothEyesText2CancellationTokeSource = new CancellationTokenSource();
            _cannotTrackBothEyesText2CancellationToken = _cannotTrackBothEyesText2CancellationTokeSource.Token;
            CancelCommand = new Command(o => Cancel(), o => true);
        }
        
        public EyePositioningCloseStrategy EyePositioningCloseStrategy { get; set; }

        public Size ValidTrackBoxSize
        {
            get => _validTrackBoxSize;
            private set
            {
                _validTrackBoxSize = value;
                NotifyPropertyChanged(() => ValidTrackBoxSize);
            }
        }

        public bool CanMoveForward
        {
            get => _canMoveForward;
            private set
            {
                _canMoveForward = value;
                NotifyPropertyChanged(() => CanMoveForward);
            }
        }

        public bool IsAlwaysClosable => EyePositioningCloseStrategy == EyePositioningCloseStrategy.ClosableByUser;

        public CalibrationType CalibrationType { get; set; }

        public ICommand CancelCommand { get; private set; }

        public bool ShowWelcomeMessage => CalibrationType == CalibrationType.NewProfile;

        public int EyeSize
        {
            get => _eyeSize;
            private set
            {
                _eyeSize = value;
                NotifyPropertyChanged(() => EyeSize);
            }
        }

        public int EyeAngle
        {
            get => _eyeAngle;
            private set
            {
                _eyeAngle = value;
                NotifyPropertyChanged(() => EyeAngle);
            }
        }

        public Color LeftEyeColor
        {
            get => _leftEyeColor;
            private set
            {
                _leftEyeColor = value;
                NotifyPropertyChanged(() => LeftEyeColor);
            }
        }

        public Color RightEyeColor
        {
            get => _rightEyeColor;
            private set
            {
                _rightEyeColor = value;
                NotifyPropertyChanged(() => RightEyeColor);
            }
        }

        public Point? LeftEyePosition
        {
            get => _leftEyePosition;
            private set
            {
                _leftEyePosition = value;
                NotifyPropertyChanged(() => LeftEyePosition);
            }
        }

        public string MessageHint
        {
            get => _messageHint;
            private set
            {
                // Equal values are ignored, so assigning the same hint again on every sample
                // raises no change notification.
                if (_messageHint == value)
                {
                    return;
                }

                _messageHint = value;
                NotifyPropertyChanged(() => MessageHint);
            }
        }

        public Point? RightEyePosition
        {
            get => _rightEyePosition;
            private set
            {
                _rightEyePosition = value;
                NotifyPropertyChanged(() => RightEyePosition);
            }
        }

        public SolidColorBrush BackgroundBrush
        {
            get => _backgroundBrush;
            set
            {
                _backgroundBrush = value;
                NotifyPropertyChanged(() => BackgroundBrush);
            }
        }

        /// <summary>
        /// Refresh is posted to the invoker so the bound properties are filled from the
        /// calculator's current values.
        /// </summary>
        public void Activate()
        {
            this.LogInfo("EyesPositioning view model: Activate");
            _invoker.BeginInvoke(Refresh);
            Activated?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            this.LogInfo("EyesPositioning view model: Cancel");
            Stop();
            Completed?.Invoke(this, CalibrationResult.Aborted);
        }

        public void MoveForward()
        {
            this.LogInfo("EyesPositioning view model: Move forward");
            Stop();
            Completed?.Invoke(this, CalibrationResult.Success);
        }

        /// <summary>
        /// Quick calibration skips this step: it reports Success at once without subscribing to the
        /// stream.
        /// </summary>
        public void Start()
        {
            if (CalibrationType == CalibrationType.QuickCalibration)
            {
                Completed?.Invoke(this, CalibrationResult.Success);
                return;
            }

            this.LogInfo("EyesPositioning view model: Start");
            ConnectAndStartTracking();
        }

        /// <summary>
        /// Disposal runs under _lock. The calculator reset, the Refresh and the clearing of the
        /// flags are posted to the invoker rather than run here.
        /// </summary>
        public void Stop()
        {
            this.LogInfo("EyesPositioning view model: Stop");
            lock (_lock)
            {
                DisposeEyeTracker();
            }

            ResetEyePositioningParameters();
        }

        public void HandleGamePadEvent(string gamePadEvent)
        {
            _statisticsRecorder?.Record(gamePadEvent);
        }

        /// <summary>
        /// Calling Stop first removes any earlier subscription and handlers, so repeated Start
        /// calls leave a single Data handler and a single Changed handler attached.
        /// </summary>
        private void ConnectAndStartTracking()
        {
            this.LogInfo("EyesPositioning view model: Start task to connect to tracker");
            Stop();

            _errorHandled = false;
            _userPositionGuideSubscription = _streamManager.Subscribe(StreamType.UserPositionGuide) as IUserPositionGuideSubscription;
            _temporaryDeviceAccessor.Devices.Changed += DeviceHandlerOnChanged;
            _userPositionGuideSubscription.Data += ConnectedEyeTrackerOnUserPositionGuide;
            this.LogInfo("EyesPositioning view model: Eye tracker is connected");
        }
            
        /// <summary>
        /// Any change to the device collection ends the step as a connection error.
        /// </summary>
        private void DeviceHandlerOnChanged(object sender, IInternalDevice e)
        {
            HandleError();
        }

        private void ResetEyePositioningParameters()
        {
            _invoker.BeginInvoke(() =>
            {
                _eyesPositioningParametersCalculator.Init();
                Refresh();
                SetCountOfInvalidDataToZero();
                CanMoveForward = false;
            });
        }

        /// <summary>
        /// NotClosable always allows moving forward, ClosedIfValidEyePosition allows it only with a
        /// Valid status, and ClosableByUser never sets this flag to true.
        /// </summary>
        private void UpdateCanMoveForward(EyesPositionStatus eyePositionStatus)
        {
            CanMoveForward = EyePositioningCloseStrategy == EyePositioningCloseStrategy.NotClosable ||
                             (EyePositioningCloseStrategy == EyePositioningCloseStrategy.ClosedIfValidEyePosition && eyePositionStatus == EyesPositionStatus.Valid);
        }

        /// <summary>
        /// Clears the debounce counter, restores the initial CannotTrackEyes status and allows the
        /// next repeated-CannotTrackEyes delay to be scheduled.
        /// </summary>
        private void SetCountOfInvalidDataToZero()
        {
            _countOfInvalidGazeData = 0;
            _prevEyesPositionStatus = EyesPositionStatus.CannotTrackEyes;
            _cannotTrackBothEyesTextIsRun = false;
        }
        
        /// <summary>
        /// The null check makes repeated Stop calls harmless. The Devices.Changed handler is
        /// removed inside it, pairing with the place where ConnectAndStartTracking attached both
        /// handlers.
        /// </summary>
        private void DisposeEyeTracker()
        {
            if (_userPositionGuideSubscription != null)
            {
                _userPositionGuideSubscription.Data -= ConnectedEyeTrackerOnUserPositionGuide;
                _userPositionGuideSubscription.Dispose();
                _userPositionGuideSubscription = null;
                _temporaryDeviceAccessor.Devices.Changed -= DeviceHandlerOnChanged;
            }
        }

        /// <summary>
        /// Maps a status to its hint text. For CannotTrackEyes it returns an empty hint at once and
        /// schedules two replacement texts, the first after 2000 ms and the second after 5000 ms;
        /// each is dropped if its token has been cancelled by then.
        /// </summary>
        private string EyesPositionStatusToString(EyesPositionStatus status)
        {
            switch (status)
            {
                case EyesPositionStatus.CannotTrackEyes:
                    _cannotTrackBothEyesTextCancellationTokeSource = new CancellationTokenSource();
                    _cannotTrackBothEyesTextCancellationToken = _cannotTrackBothEyesTextCancellationTokeSource.Token;
                    Task.Delay(2000, _cannotTrackBothEyesTextCancellationToken).ContinueWith(
                        _ =>
                        {
                            // ContinueWith runs even when the delay was cancelled, so the token is
                            // checked here before the hint is posted.
                            if (_cannotTrackBothEyesTextCancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            _invoker.BeginInvoke(() => MessageHint = LanguageResources.EyesPositioning_FullScreenMessage_CanNotTrackBothEyes);
                        });

                    _cannotTrackBothEyesText2CancellationTokeSource = new CancellationTokenSource();
                    _cannotTrackBothEyesText2CancellationToken = _cannotTrackBothEyesText2CancellationTokeSource.Token;
                    Task.Delay(5000, _cannotTrackBothEyesText2CancellationToken).ContinueWith(
                        _ =>
                        {
                            if (_cannotTrackBothEyesText2CancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            _invoker.BeginInvoke(() => MessageHint = LanguageResources.EyesPositioning_FullScreenMessage_CanNotTrackBothEyes2);
                        });

                    return string.Empty;
                case EyesPositionStatus.MoveCloser:
                    return LanguageResources.EyesPositioning_FullScreenMessage_MoveCloser;
                case EyesPositionStatus.LeanBack:
                    return LanguageResources.EyesPositioning_FullScreenMessage_LeanBack;
                case EyesPositionStatus.MoveRight:
                    return LanguageResources.EyesPositioning_FullScreenMessage_MoveRight;
                case EyesPositionStatus.MoveLeft:
                    return LanguageResources.EyesPositioning_FullScreenMessage_MoveLeft;
                case EyesPositionStatus.MoveDown:
                    return LanguageResources.EyesPositioning_FullScreenMessage_MoveDown;
                case EyesPositionStatus.MoveUp:
                    return LanguageResources.EyesPositioning_FullScreenMessage_MoveUp;
                case EyesPositionStatus.Valid:
                    return string.Empty;
                default:
                    throw new NotImplementedException(string.Format(CultureInfo.CurrentCulture, "Can not covert {0}.{1} to string.", nameof(EyesPositionStatus), status));
            }
        }

        /// <summary>
        /// Copies the size and positions from the calculator, then derives the tilt and the colors.
        /// EyeAngle is the atan2 of the vertical over the horizontal offset between the eyes, in
        /// degrees, scaled by 0.67 and rounded. For eyes at (0,0) and (100,10) that is about 5.71
        /// degrees, times 0.67 gives 3.83, so 4. EyeAngle keeps its old value when either eye is
        /// missing.
        /// </summary>
        private void Refresh()
        {
            EyeSize = _eyesPositioningParametersCalculator.EyeSize;
            LeftEyePosition = _eyesPositioningParametersCalculator.LeftEyePosition;
            RightEyePosition = _eyesPositioningParametersCalculator.RightEyePosition;

            if (LeftEyePosition.HasValue &&
                RightEyePosition.HasValue)
            {
                var opposite = RightEyePosition.Value.X - LeftEyePosition.Value.X;
                var tan = Math.Atan2(RightEyePosition.Value.Y - LeftEyePosition.Value.Y, opposite);
                EyeAngle = Convert.ToInt32(tan * 180 / Math.PI * 0.67);
            }

            LeftEyeColor = EyePositioningUtils.EyeSizeToEyeColor(LeftEyePosition, EyeSize);
            RightEyeColor = EyePositioningUtils.EyeSizeToEyeColor(RightEyePosition, EyeSize);
        }

        /// <summary>
        /// Posted to the invoker. Every call stops tracking, but Completed with ConnectionError is
        /// raised only for the first error after a connect.
        /// </summary>
        private void HandleError()
        {
            _invoker.BeginInvoke(() =>
            {
                Stop();

                if (!_errorHandled)
                {
                    _errorHandled = true;
                    Completed?.Invoke(this, CalibrationResult.ConnectionError);
                }
            });
        }

        /// <summary>
        /// Hint processing is posted to the invoker. The presence check below runs on the thread
        /// that raised the event, and only for ClosedIfValidEyePosition.
        /// </summary>
        private void ConnectedEyeTrackerOnUserPositionGuide(object sender, IUserPositionGuideData userPositionGuide)
        {
            _invoker.BeginInvoke(() =>
            {
                ProcessUserPositionData(userPositionGuide);
            });

            if (EyePositioningCloseStrategy != EyePositioningCloseStrategy.ClosedIfValidEyePosition)
            {
                return;
            }

            // The timestamp divided by 1000, the unit all the time thresholds here are compared
            // in.
            var time = userPositionGuide.Timestamp.Value / 1000;

            // Zero means unset, so the first sample's time becomes the start of the initial
            // waiting period.
            if (_startTime == 0)
            {
                _startTime = time;
            }

            // Example: if the first sample arrives at 1000, samples before 7000 are ignored.
            if(time - _startTime < InitialTime)
            {
                return;
            }

            // Fires once presence has lasted more than 3000 and the last applied status allows
            // moving forward.
            if (GetAccumulatedPresenceTimeInMs(userPositionGuide, time) > PresenceTime)
            {
                if (!_triggeredTryToMoveForward && CanMoveForward)
                {
                    MoveForwardEvent?.Invoke(this, EventArgs.Empty);
                    _triggeredTryToMoveForward = true;
                }
            }
        }

        /// <summary>
        /// Presence starts at the first sample with either eye position and lasts until samples
        /// with neither eye have continued for more than AbsenceOffset; shorter gaps still count as
        /// present. Example: eyes at 0; none at 100 returns 100; none at 700 ends presence (700-100
        /// &gt; 500) and returns 0; eyes again at 800 restart presence from 800.
        /// </summary>
        private long GetAccumulatedPresenceTimeInMs(IUserPositionGuideData userPositionGuide, long time)
        {
            if (userPositionGuide.LeftPositionNormalized != null || userPositionGuide.RightPositionNormalized != null)
            {
                _noGazeTimeStamp = 0;
                if (_presence == false)
                {
                    _gazeTimeStamp = time;
                    _presence = true;
                }
            }
            else if(_presence)
            {
                if (_noGazeTimeStamp == 0)
                {
                    _noGazeTimeStamp = time;
                }
                else if (time - _noGazeTimeStamp > AbsenceOffset)
                {
                    _presence = false;
                }
            }

            return _presence ? time - _gazeTimeStamp : 0;
        }

        /// <summary>
        /// Feeds the sample to the calculator, refreshes the bound properties, then applies the new
        /// status to the hint through a debounce that depends on the last applied status.
        /// </summary>
        private void ProcessUserPositionData(IUserPositionGuideData userPositionGuide)
        {
            _eyesPositioningParametersCalculator.ReceiveUserPositionData(userPositionGuide);
            Refresh();

            var eyesPositionStatus = _eyesPositioningParametersCalculator.Status;

            switch (eyesPositionStatus)
            {
                // Valid applies at once: pending cannot-track hints are cancelled, the counter is
                // cleared and the hint is emptied.
                case EyesPositionStatus.Valid:
                    _cannotTrackBothEyesTextCancellationTokeSource.Cancel();
                    _cannotTrackBothEyesText2CancellationTokeSource.Cancel();
                    _prevEyesPositionStatus = EyesPositionStatus.Valid;
                    _countOfInvalidGazeData = 0;
                    UpdateCanMoveForward(eyesPositionStatus);
                    MessageHint = EyesPositionStatusToString(eyesPositionStatus);
                    break;
                case EyesPositionStatus.MoveCloser:
                case EyesPositionStatus.LeanBack:
                case EyesPositionStatus.MoveRight:
                case EyesPositionStatus.MoveLeft:
                case EyesPositionStatus.MoveDown:
                case EyesPositionStatus.MoveUp:
                    _cannotTrackBothEyesTextCancellationTokeSource.Cancel();
                    _cannotTrackBothEyesText2CancellationTokeSource.Cancel();
                    // Leaving Valid for a move status takes 11 samples. A move status that follows
                    // another move status or CannotTrackEyes is applied at once.
                    if (_prevEyesPositionStatus == EyesPositionStatus.Valid)
                    {
                        TryChangeMessageHint(eyesPositionStatus, MaxCountOfInvalidGazeDataFrom2To3);
                    }
                    else
                    {
                        _countOfInvalidGazeData = 0;
                        _prevEyesPositionStatus = eyesPositionStatus;
                        UpdateCanMoveForward(eyesPositionStatus);
                        MessageHint = EyesPositionStatusToString(eyesPositionStatus);
                    }

                    break;
                case EyesPositionStatus.CannotTrackEyes:
                    // Leaving Valid for CannotTrackEyes takes 49 samples through
                    // TryChangeMessageHint. The counter is shared with move statuses, so mixed
                    // invalid samples count toward whichever threshold the current sample uses.
                    if (_prevEyesPositionStatus == EyesPositionStatus.Valid)
                    {
                        TryChangeMessageHint(eyesPositionStatus, MaxCountOfInvalidGazeDataFrom3To1);
                    }
                    else if (_prevEyesPositionStatus != EyesPositionStatus.CannotTrackEyes)
                    {
                        _countOfInvalidGazeData++;
                        if (_countOfInvalidGazeData >= MaxCountOfInvalidGazeDataFrom2To1)
                        {
                            _countOfInvalidGazeData = 0;
                            _prevEyesPositionStatus = eyesPositionStatus;
                            UpdateCanMoveForward(eyesPositionStatus);
                            MessageHint = EyesPositionStatusToString(eyesPositionStatus);
                        }
                    }
                    else if (!_cannotTrackBothEyesTextIsRun)
                    {
                        _cannotTrackBothEyesTextIsRun = true;
                        _cannotTrackBothEyesTextCancellationTokeSource = new CancellationTokenSource();
                        _cannotTrackBothEyesTextCancellationToken = _cannotTrackBothEyesTextCancellationTokeSource.Token;
                        Task.Delay(3000, _cannotTrackBothEyesTextCancellationToken).ContinueWith(_ =>
                        {
                            _invoker.BeginInvoke(() =>
                            {
                                // Checked inside the posted action, so a cancellation that arrives
                                // before the action runs still suppresses the hint.
                                if (_cannotTrackBothEyesTextCancellationToken.IsCancellationRequested)
                                {
                                    return;
                                }

                                MessageHint = EyesPositionStatusToString(eyesPositionStatus);
                            });
                        });
                    }

                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Debounce used when leaving Valid. The first invalid sample sets the counter to 1 and
        /// each later one adds 1, so with a limit of 11 the 11th consecutive invalid sample applies
        /// its own status. The counter is left where it stopped, so a following CannotTrackEyes run
        /// starts counting from there.
        /// </summary>
        private void TryChangeMessageHint(EyesPositionStatus eyesPositionStatus, int maxCountOfInvalidGazeData)
        {
            if (_countOfInvalidGazeData == 0)
            {
                _countOfInvalidGazeData = 1;
            }
            else
            {
                _countOfInvalidGazeData++;
                if (_countOfInvalidGazeData >= maxCountOfInvalidGazeData)
                {
                    _prevEyesPositionStatus = eyesPositionStatus;
                    UpdateCanMoveForward(eyesPositionStatus);
                    MessageHint = EyesPositionStatusToString(eyesPositionStatus);
                }
            }
        }
    }
}
