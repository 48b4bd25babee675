/*
 * Drives the window that replays a finished gaze recording: it binds a screenshot background,
 * heatmap and gaze-plot overlays and a three-handle timeline to a WPF view, and exports the result
 * as an image or video. Timeline handles hold fractions of the recording from 0.0 to 1.0, and
 * MapTimelineValueToRecordingTime turns them into recording timestamps that pick the screenshot
 * and the static overlay frame. Overlay images are built on worker tasks, frozen, and handed back
 * through the GUI dispatcher; they are accepted only while no animation runs and the position
 * handle is shown. Show resets the timeline and enables features from the recorder's data, and
 * closing is routed through CloseCommand, which ends in NewRecording and a request to show the
 * recorder.
 */
namespace Tobii.GazeViewer.Visualization.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using ZalreRia.SharedComponents.Localization;
    using ZalreRia.SharedComponents.Logging;

    using Tobii.GazeViewer.BlendViews.Blend;
    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.EyeTracking.GazePlots;
    using Tobii.GazeViewer.Common.EyeTracking.Heatmaps;
    using Tobii.GazeViewer.Common.ScreenCapture;
    using Tobii.GazeViewer.Common.Settings;
    using Tobii.GazeViewer.Common.Statistics;
    using Tobii.GazeViewer.Common.Time;
    using Tobii.GazeViewer.LiveGaze;
    using Tobii.GazeViewer.Recorder;
    using Tobii.GazeViewer.Visualization.Sound;
    using Tobii.Licensing.UI.ViewModel;
    using Level = Tobii.Statistics.Client.Common.Sessions.Level;
    using WindowTitles = Tobii.GazeViewer.BlendViews.Blend.WindowTitles;

    /// <summary>
    /// View model owned by one VisualizationWindowView: the constructor makes itself the window's
    /// DataContext, so every public property below is a binding source refreshed through
    /// NotifyPropertyChanged.
    /// </summary>
    public sealed class VisualizationWindowViewModel : ViewModelBase, IDisposable, IViewModel
    {
        #region [  Constants  ]

        /// <summary>
        /// Debounce delay in milliseconds for the position timer. Every move of the middle handle
        /// and every timeline key release re-arms it, so overlays are regenerated only once 200 ms
        /// pass without another change.
        /// </summary>
        private const int PositionValueTimerDelay = 200;

        #endregion

        #region [  Fields  ]

        private readonly ILiveGaze _liveGaze;
        private readonly SettingsHelper _settingsHelper;
        private readonly ILocalizedResources _localizedResourceManager;
        private readonly VisualizationWindowView _window;
        /// <summary>
        /// Created disarmed in the constructor and armed only through Change with a single due time
        /// and no period, so each arming gives at most one callback, which runs on a thread-pool
        /// thread.
        /// </summary>
        private readonly Timer _positionValueTimer;
        private readonly SaveStateHelper _saveStateHelper;
        /// <summary>
        /// Its Volume acts as the mute switch: IsAudioOn writes 1 or 0 instead of stopping
        /// playback.
        /// </summary>
        private readonly SoundPlayer _soundPlayer;
        private readonly VisualizeToFile _visualizeToFile;
        /// <summary>
        /// Shares this view model and both image builders; its AnimationStarted and
        /// AnimationStopped events drive AnimationInProgress and sound playback.
        /// </summary>
        private readonly AnimationHandler _animationHandler;
        private readonly HeatmapImageBuilder _heatmapImageBuilder;
        private readonly GazePlotImageBuilder _gazePlotImageBuilder;
        private readonly Style _messageBoxStyle;

        /// <summary>
        /// Set anew by every LoadImage call.
        /// </summary>
        private BitmapImage _loadedImage;

        // Commands
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Supplies recording length, start time, recording interval, recording state, user name
        /// and the recording id used for screenshot, audio and export paths.
        /// </summary>
        private readonly IDataRecorder _dataRecorder;
        private ICommand _toggleHeatmapCommand;
        private ICommand _toggleGazePlotCommand;
        private ICommand _toggleSoundCommand;
        private ICommand _startAnimatedVisualizationCommand;
        private ICommand _stopAnimatedVisualizationCommand;
        private ICommand _saveImageCommand;
        private ICommand _saveVideoCommand;
        private ICommand _closeCommand;
        private ICommand _showSettingsWindowCommand;
        private ICommand _hideExportProgressCommand;
        private ICommand _cancelExportCommand;
        private ICommand _timelineMousePressedCommand;
        private ICommand _timelineMouseReleasedCommand;
        private ICommand _timelineKeyReleasedCommand;

        private bool _isExportProgressVisible;
        private bool _isVideoExportInProgress;
        private bool _isMouseOverLowerBoundaryHandle;
        private bool _isMouseOverMiddleHandle;
        private bool _isMouseOverUpperBoundaryHandle;
        private bool _isMouseOverSelectedInterval;
        private bool _isMouseOverTrack;
        /// <summary>
        /// Middle-handle position captured when a range drag starts; on release it is used to put
        /// the middle handle back inside the new range.
        /// </summary>
        private double _previousMiddleTimelineValue;
        /// <summary>
        /// True while a displayed overlay belongs to an older position and false once its
        /// regeneration finishes; feeds OutdatedScreenshotOverlayVisible.
        /// </summary>
        private bool _outdatedHeatmap;
        private bool _outdatedGazePlot;
        private string _saveImageButtonText;
        private string _saveVideoButtonText;
        private string _videoOutputPath;
        private string _videoExportStatusText;
        private string _videoExportStatusProgressText;
        private string _soundStatusText;
        private string _profileText;

        // Image rendering
        private Heatmap _heatmap;
        /// <summary>
        /// Built lazily by the GazePlot property and dropped when recording stops, so the next
        /// access creates it again.
        /// </summary>
        private GazePlot _gazePlot;
        private BitmapImage _screenshotImageSource;
        private ImageSource _heatmapImageSource;
        private ImageSource _gazePlotImageSource;

        // UI control
        private bool _heatmapVisible;
        private bool _isHeatmapEnabled;
        private bool _gazePlotVisible;
        private bool _isGazePlotEnabled;
        private bool _positionHandleVisible;
        private bool _rangeHandlesVisible;
        private bool _isAnimationEnabled;
        private bool _isSaveImageEnabled;
        private bool _isSaveVideoEnabled;
        private bool _isTimelineEnabled;
        private bool _isAudioEnabled;
        private bool _audioOn;
        private bool _isInterfaceEnabled;

        // Timeline range selection
        private double _timelineSelectionStartInRelativeTime;
        private double _timelineSelectionEndInRelativeTime;
        /// <summary>
        /// Middle (position) handle; its setter clamps it into the selected range.
        /// </summary>
        private double _positionValue;

        // Video export
        private double _videoExportProgressValue;
        private bool _videoExportProgressIsIndeterminate;

        #endregion

        #region [  Constructor  ]

        /// <summary>
        /// Wires services, builds helpers, sets default texts and flags, and makes the window bind
        /// to this instance. The timeline starts as the full recording with the position handle at
        /// its end; the backing fields are written directly so none of the setters' background
        /// updates run here, and the three notifications tell the view afterwards.
        /// </summary>
        public VisualizationWindowViewModel(
            ISettingsStore settingsStore,
            IDataRecorder dataRecorder,
            Dispatcher guiDispatcher,
            IDisplayAreaProvider displayAreaProvider,
            ILiveGaze liveGaze,
            TimeProvider timeProvider,
            VisualizationWindowView window,
            ILocalizedResources localizedResourceManager)
        {
            _settingsHelper = new SettingsHelper(settingsStore, displayAreaProvider);

            _dispatcher = guiDispatcher;
            _dataRecorder = dataRecorder;
            // The cached Heatmap and GazePlot are discarded whenever a recording stops.
            _dataRecorder.RecordingStopped += DataRecorderOnRecordingStopped;
            _liveGaze = liveGaze;
            _window = window;
            _localizedResourceManager = localizedResourceManager;
            _localizedResourceManager.CultureChanged += LocalizedResourceManagerOnCultureChanged;

            _saveStateHelper = new SaveStateHelper();
            _visualizeToFile = new VisualizeToFile(displayAreaProvider);
            _heatmapImageBuilder = new HeatmapImageBuilder(settingsStore);
            _gazePlotImageBuilder = new GazePlotImageBuilder(settingsStore, 1.0f);
            // Constructed after both builders because it receives them.
            _animationHandler = new AnimationHandler(this, timeProvider, _heatmapImageBuilder, _gazePlotImageBuilder);
            _soundPlayer = new SoundPlayer();

            // These setters read localized strings, so _localizedResourceManager must already be
            // assigned.
            SaveImageButtonText = SaveImageString;
            SaveVideoButtonText = SaveVideoString;
            VideoExportStatusText = VideoExportStatusExporting;
            SoundButtonText = SoundOnString;

            _window.Title = WindowTitles.VisualizationWindowTitle;
            ProfileText = _dataRecorder != null ? _dataRecorder.UserName : null;

            // Enabled flags are set before visibility because HeatmapVisible and GazePlotVisible
            // AND the requested value with them; the reverse order would leave both overlays
            // hidden.
            IsHeatmapEnabled = true;
            HeatmapVisible = true;
            IsGazePlotEnabled = true;
            GazePlotVisible = true;
            // Goes through the setter, which also sets the volume and SoundButtonText.
            IsAudioOn = true;
            _soundPlayer.Volume = 1.0;

            PositionHandleVisible = true;
            RangeHandlesVisible = true;
            // A due time and period of Timeout.Infinite create the timer without starting it.
            _positionValueTimer = new Timer(OnPositionValueTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);

            // Initialize timeline
            _timelineSelectionStartInRelativeTime = 0.0;
            _positionValue = _timelineSelectionEndInRelativeTime = 1.0;

            NotifyPropertyChanged(() => LowerTimelineValue);
            NotifyPropertyChanged(() => MiddleTimelineValue);
            NotifyPropertyChanged(() => UpperTimelineValue);

            // Assigned after the initial values so the first binding pass reads them.
            _window.DataContext = this;
            _animationHandler.AnimationStarted += AnimationStartedHandler;
            _animationHandler.AnimationStopped += AnimationStoppedHandler;

            // Style for the Xceed message boxes in CloseCommand; the as cast yields null if the
            // resource is not a Style.
            _messageBoxStyle = window.FindResource("ExitMessageBoxStyle") as Style;
        }

        #endregion

        #region [  Events  ]

        /// <summary>
        /// Raised through OnViewTransitionRequested to ask the host to switch views, to the
        /// settings window or back to the recorder.
        /// </summary>
        public event EventHandler<ViewTransitionRequestedEventArgs> ViewTransitionRequested;

        public event EventHandler ShowLicensingWindowRequested
        {
            add
            {
            }
            remove
            {
            }
        }

        #endregion

        #region [  Public properties  ]

        public string ProfileText
        {
            get { return _profileText; }
            set
            {
                _profileText = value;
                NotifyPropertyChanged(() => ProfileText);
            }
        }

        public BitmapImage ScreenshotImageSource
        {
            get
            {
                return _screenshotImageSource;
            }

            internal set
            {
                // An image equal to the current one is ignored so no needless notification is
                // raised; while the current value is null any new value is taken.
                if (_screenshotImageSource != null && _screenshotImageSource.Equals(value))
                {
                    return;
                }

                _screenshotImageSource = value;
                NotifyPropertyChanged(() => ScreenshotImageSource);
            }
        }

        /// <summary>
        /// The getter returns null while the heatmap is disabled or hidden, so the view drops the
        /// overlay while the generated image stays in the field and reappears when HeatmapVisible
        /// raises this property again.
        /// </summary>
        public ImageSource HeatmapImageSource
        {
            get
            {
                if (!IsHeatmapEnabled || !HeatmapVisible)
                {
                    return null;
                }

                return _heatmapImageSource;
            }

            // Internal so generation tasks and the animation code can push frames; setting null
            // discards the stored image.
            internal set
            {
                _heatmapImageSource = value;
                NotifyPropertyChanged(() => HeatmapImageSource);
            }
        }

        /// <summary>
        /// Same gating as HeatmapImageSource, using the gaze-plot flags.
        /// </summary>
        public ImageSource GazePlotImageSource
        {
            get
            {
                if (!IsGazePlotEnabled || !GazePlotVisible)
                {
                    return null;
                }

                return _gazePlotImageSource;
            }

            internal set
            {
                _gazePlotImageSource = value;
                NotifyPropertyChanged(() => GazePlotImageSource);
            }
        }

        public bool AnimationInProgress
        {
            get
            {
                // Returns false when no animation handler is present.
                return _animationHandler != null && _animationHandler.AnimationInProgress;
            }

            // Also locks the timeline for the length of the animation: IsTimelineEnabled takes the
            // inverse of the new state.
            set
            {
                _animationHandler.AnimationInProgress = value;
                IsTimelineEnabled = !AnimationInProgress;

                NotifyPropertyChanged(() => AnimationInProgress);
            }
        }

        public bool HeatmapVisible
        {
            get
            {
                return _heatmapVisible;
            }
            // Visibility can be true only while the heatmap is enabled; with IsHeatmapEnabled
            // false, setting true stores false. HeatmapImageSource is raised too because its
            // getter depends on this flag.
            set
            {
                _heatmapVisible = value && IsHeatmapEnabled;

                NotifyPropertyChanged(() => HeatmapVisible);
                NotifyPropertyChanged(() => HeatmapImageSource);
                NotifyPropertyChanged(() => VisualizationTypeText);
            }
        }

        public bool IsHeatmapEnabled
        {
            get
            {
                return _isHeatmapEnabled;
            }
            // Disabling clears the stored image and forces visibility off; enabling does not make
            // the overlay visible, HeatmapVisible must be set afterwards.
            set
            {
                _isHeatmapEnabled = value;
                if (!value)
                {
                    HeatmapImageSource = null;
                    HeatmapVisible = false;
                }

                NotifyPropertyChanged(() => IsHeatmapEnabled);
                NotifyPropertyChanged(() => VisualizationTypeText);
            }
        }

        public bool GazePlotVisible
        {
            get
            {
                return _gazePlotVisible;
            }
            // Same rule as HeatmapVisible: true is stored only while IsGazePlotEnabled is true.
            set
            {
                _gazePlotVisible = value && IsGazePlotEnabled;

                NotifyPropertyChanged(() => GazePlotVisible);
                NotifyPropertyChanged(() => GazePlotImageSource);
                NotifyPropertyChanged(() => VisualizationTypeText);
            }
        }

        public bool IsGazePlotEnabled
        {
            get
            {
                return _isGazePlotEnabled;
            }
            // Disabling clears the stored gaze-plot image and hides it; enabling leaves visibility
            // as it is.
            set
            {
                _isGazePlotEnabled = value;
                if (!value)
                {
                    GazePlotImageSource = null;
                    GazePlotVisible = false;
                }

                NotifyPropertyChanged(() => IsGazePlotEnabled);
                NotifyPropertyChanged(() => VisualizationTypeText);
            }
        }

        /// <summary>
        /// Hidden while a range handle or the track is dragged. While hidden, static overlay
        /// results are discarded, the range setters show the screenshot at the dragged boundary,
        /// and middle-handle moves skip their screenshot and timer update.
        /// </summary>
        public bool PositionHandleVisible
        {
            get
            {
                return _positionHandleVisible;
            }
            set
            {
                _positionHandleVisible = value;
                NotifyPropertyChanged(() => PositionHandleVisible);
            }
        }

        public bool RangeHandlesVisible
        {
            get
            {
                return _rangeHandlesVisible;
            }
            set
            {
                _rangeHandlesVisible = value;
                NotifyPropertyChanged(() => RangeHandlesVisible);
            }
        }

        public bool IsAnimationEnabled
        {
            get
            {
                return _isAnimationEnabled;
            }
            set
            {
                _isAnimationEnabled = value;
                NotifyPropertyChanged(() => IsAnimationEnabled);
            }
        }

        public bool IsSaveImageEnabled
        {
            get
            {
                return _isSaveImageEnabled;
            }
            set
            {
                _isSaveImageEnabled = value;
                NotifyPropertyChanged(() => IsSaveImageEnabled);
            }
        }

        public bool IsSaveVideoEnabled
        {
            get
            {
                return _isSaveVideoEnabled;
            }
            set
            {
                _isSaveVideoEnabled = value;
                NotifyPropertyChanged(() => IsSaveVideoEnabled);
            }
        }

        /// <summary>
        /// The mouse-over flags are set by the view; the timeline commands read them to tell which
        /// part of the slider a press or release hit.
        /// </summary>
        public bool IsMouseOverLowerBoundaryHandle
        {
            get
            {
                return _isMouseOverLowerBoundaryHandle;
            }
            set
            {
                _isMouseOverLowerBoundaryHandle = value;
                NotifyPropertyChanged(() => IsMouseOverLowerBoundaryHandle);
            }
        }

        public bool IsMouseOverMiddleHandle
        {
            get
            {
                return _isMouseOverMiddleHandle;
            }
            set
            {
                _isMouseOverMiddleHandle = value;
                NotifyPropertyChanged(() => IsMouseOverMiddleHandle);
            }
        }

        public bool IsMouseOverUpperBoundaryHandle
        {
            get
            {
                return _isMouseOverUpperBoundaryHandle;
            }
            set
            {
                _isMouseOverUpperBoundaryHandle = value;
                NotifyPropertyChanged(() => IsMouseOverUpperBoundaryHandle);
            }
        }

        public bool IsMouseOverSelectedInterval
        {
            get
            {
                return _isMouseOverSelectedInterval;
            }
            set
            {
                _isMouseOverSelectedInterval = value;
                NotifyPropertyChanged(() => IsMouseOverSelectedInterval);
            }
        }

        public bool IsMouseOverTrack
        {
            get
            {
                return _isMouseOverTrack;
            }
            set
            {
                _isMouseOverTrack = value;
                NotifyPropertyChanged(() => IsMouseOverTrack);
            }
        }

        /// <summary>
        /// Turned off while an animation runs and whenever the interface is disabled.
        /// </summary>
        public bool IsTimelineEnabled
        {
            get
            {
                return _isTimelineEnabled;
            }
            set
            {
                _isTimelineEnabled = value;
                NotifyPropertyChanged(() => IsTimelineEnabled);
            }
        }

        public bool IsAudioEnabled
        {
            get
            {
                return _isAudioEnabled;
            }
            set
            {
                // Disabling audio also switches it off through IsAudioOn, which drops the volume
                // to 0.
                _isAudioEnabled = value;
                if (!value)
                {
                    IsAudioOn = false;
                }

                NotifyPropertyChanged(() => IsAudioEnabled);
            }
        }

        public bool IsAudioOn
        {
            get
            {
                return _audioOn;
            }
            // Switching off sets the volume to 0 rather than stopping the player, so playback
            // keeps pace with the animation; the button text is refreshed too.
            set
            {
                _audioOn = value;
                _soundPlayer.Volume = (value) ? 1 : 0;
                SoundButtonText = _audioOn ? SoundOnString : SoundOffString;
                NotifyPropertyChanged(() => IsAudioOn);
            }
        }

        /// <summary>
        /// True when at least one overlay is displayed and marked outdated, so the view can signal
        /// that the shown overlay belongs to an earlier position. The image getters already return
        /// null when an overlay is disabled or hidden, so the extra flag checks repeat that
        /// condition.
        /// </summary>
        public bool OutdatedScreenshotOverlayVisible
        {
            get
            {
                return
                    ((HeatmapImageSource != null && IsHeatmapEnabled && HeatmapVisible && OutdatedHeatmap) ||
                    (GazePlotImageSource != null && IsGazePlotEnabled && GazePlotVisible && OutdatedGazePlot));
            }
        }

        public bool OutdatedHeatmap
        {
            get
            {
                return _outdatedHeatmap;
            }
            // Also raises OutdatedScreenshotOverlayVisible, which depends on it. Written from
            // worker tasks and the position timer as well as from the GUI thread.
            private set
            {
                _outdatedHeatmap = value;
                NotifyPropertyChanged(() => OutdatedHeatmap);
                NotifyPropertyChanged(() => OutdatedScreenshotOverlayVisible);
            }
        }

        public bool OutdatedGazePlot
        {
            get
            {
                return _outdatedGazePlot;
            }
            private set
            {
                _outdatedGazePlot = value;
                NotifyPropertyChanged(() => OutdatedGazePlot);
                NotifyPropertyChanged(() => OutdatedScreenshotOverlayVisible);
            }
        }

        #endregion

        #region [  Commands  ]

        /// <summary>
        /// Each command is created on first access and cached in its field by the ?? assignment, so
        /// the view always binds the same instance.
        /// </summary>
        public ICommand ToggleHeatmapCommand
        {
            get
            {
                return _toggleHeatmapCommand
                       ?? (_toggleHeatmapCommand = new DelegateCommand(() =>
                       {
                           HeatmapVisible = !HeatmapVisible;

                           // During an export the video button shows the saving text, so labels
                           // are reset only when no export is running.
                           if (!IsVideoExportInProgress)
                           {
                               ResetSaveButtonTexts();
                           }
                       }));
            }
        }

        public ICommand ToggleGazePlotCommand
        {
            get
            {
                return _toggleGazePlotCommand
                       ?? (_toggleGazePlotCommand = new DelegateCommand(() =>
                       {
                           GazePlotVisible = !GazePlotVisible;

                           if (!IsVideoExportInProgress)
                           {
                               ResetSaveButtonTexts();
                           }
                       }));
            }
        }

        public ICommand ToggleSoundCommand
        {
            get
            {
                return _toggleSoundCommand
                       ?? (_toggleSoundCommand = new DelegateCommand(() =>
                       {
                           // Sound cannot be toggled while the recorder is recording.
                           if (!_dataRecorder.IsRecording)
                           {
                               IsAudioOn = !IsAudioOn;
                           }
                       }));
            }
        }

        public ICommand StartAnimatedVisualizationCommand
        {
            get
            {
                return _startAnimatedVisualizationCommand
                       ?? (_startAnimatedVisualizationCommand = new DelegateCommand(() =>
                       {
                           // The screenshot at the lower handle is shown first, then an animation
                           // over the selected range starts unless the recorder is recording,
                           // animation is disabled, or one is already running.
                           UpdateScreenshot(MapTimelineValueToRecordingTime(LowerTimelineValue));

                           if (!_dataRecorder.IsRecording && IsAnimationEnabled && !AnimationInProgress)
                           {
                               if (IsAudioEnabled)
                               {
                                   // Set only when the recording has audio; playback itself starts
                                   // in AnimationStartedHandler.
                                   _soundPlayer.AudioFilePath = Utilities.GetAudioFilePath(_dataRecorder.CurrentRecordingId);
                               }

                               // Outdated markers are cleared and pending static generation is
                               // stopped before playback; static results that still arrive during
                               // the animation are dropped by UpdateHeatmap and UpdateGazePlot.
                               OutdatedHeatmap = false;
                               OutdatedGazePlot = false;
                               StopGeneratingHeatmap();
                               StopGeneratingGazePlot();

                               // Players are rebuilt for each run from the current Heatmap and
                               // GazePlot, which already hold the selected interval.
                               UpdateAnimationHandler();
                               _animationHandler.StartAnimation(MapTimeLineIntervalToRecordingTimeInterval(LowerTimelineValue, UpperTimelineValue));
                           }
                       }));
            }
        }

        public ICommand StopAnimatedVisualizationCommand
        {
            get
            {
                return _stopAnimatedVisualizationCommand
                       ?? (_stopAnimatedVisualizationCommand = new DelegateCommand(() =>
                       {
                           // Acts only while an animation runs and the recorder is idle; audio is
                           // stopped here directly as well.
                           if (!_dataRecorder.IsRecording && AnimationInProgress)
                           {
                               _animationHandler.StopAnimation();
                               _soundPlayer.Stop();
                           }
                       }));
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand
                       ?? (_closeCommand = new DelegateCommand(() =>
                       {
                           // Leaving the visualization: during an export the user must answer Yes,
                           // then the export is aborted and NewRecording runs from the abort
                           // event. Otherwise a confirmation is asked only when IsDirty reports
                           // unsaved changes. Any answer other than Yes keeps the window.
                           if (IsVideoExportInProgress)
                           {
                               if (Xceed.Wpf.Toolkit.MessageBox.Show(CloseDuringExportingWarning, ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.Cancel, _messageBoxStyle) != MessageBoxResult.Yes)
                               {
                                   return;
                               }

                               // The handler is attached before aborting so it cannot miss the
                               // event; it detaches itself on its first call.
                               _visualizeToFile.VideoWorkIsAborted += SaveToVideoIsAbortedBeforeNewRecording;
                               _visualizeToFile.AbortVideoWork();
                           }
                           else
                           {
                               if (IsDirty && Xceed.Wpf.Toolkit.MessageBox.Show(CloseWithUnsavedChangesWarning, ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.Cancel, _messageBoxStyle) != MessageBoxResult.Yes)
                               {
                                   return;
                               }

                               NewRecording();
                           }
                       }));
            }
        }

        public ICommand ShowSettingsWindowCommand
        {
            get
            {
                return _showSettingsWindowCommand
                       ?? (_showSettingsWindowCommand = new DelegateCommand(() =>
                       {
                           // The host decides how to show settings through the
                           // ViewTransitionRequested event.
                           OnViewTransitionRequested(ViewTransition.ShowSettings);
                       }));
            }
        }

        public ICommand SaveImageCommand
        {
            get
            {
                return _saveImageCommand
                       ?? (_saveImageCommand = new DelegateCommand(() =>
                       {
                           // Saving an image is ignored while the recorder is recording.
                           if (_dataRecorder.IsRecording)
                           {
                               return;
                           }

                           // update strings
                           SaveImageButtonText = SaveImageString;

                           // Save image to selected directory
                           var saveImageResult = _visualizeToFile.SaveImage(HeatmapVisible, GazePlotVisible, ScreenshotImageSource, HeatmapImageSource, GazePlotImageSource, GetAbsoluteTimelinePosition(MiddleTimelineValue), ProfileText);
                           // On success the label switches to the saved text and the visible
                           // overlays and range are stored, which IsDirty later compares against.
                           if (saveImageResult)
                           {
                               SaveImageButtonText = SavedImageString;
                               StoreCurrentState(_saveStateHelper);
                           }
                           // Usage statistics use the middle position in seconds: 0.25 of an 80 s
                           // recording gives startTimeSec 20. The record is written whether or not
                           // the save succeeded.
                           double totalDurationSec = _dataRecorder.RecordingLength.TotalSeconds;
                           double startTimeSec = TimeSpan.FromSeconds(MiddleTimelineValue * totalDurationSec).TotalSeconds;
                           StatisticsProxy.Instance.Record("save.image", Level.TobiiUsage, saveImageResult, _dataRecorder.CurrentRecordingId, totalDurationSec, startTimeSec, HeatmapVisible, GazePlotVisible);
                       }));
            }
        }

        public ICommand SaveVideoCommand
        {
            get
            {
                return _saveVideoCommand
                       ?? (_saveVideoCommand = new DelegateCommand(() =>
                       {
                           // UpdateScreenshot runs first because it disables the interface when no
                           // screenshot can be loaded; the check below then stops the export.
                           UpdateScreenshot(MapTimelineValueToRecordingTime(MiddleTimelineValue));

                           if (!IsInterfaceEnabled)
                           {
                               return;
                           }

                           SaveVideoButtonText = SaveVideoString;

                           // Removing before adding keeps exactly one subscription of each handler
                           // however many exports are started.
                           _visualizeToFile.VideoWorkIsDone -= SaveToVideoIsDone;
                           _visualizeToFile.VideoWorkIsDone += SaveToVideoIsDone;
                           _visualizeToFile.VideoWorkIsAborted -= SaveToVideoIsAborted;
                           _visualizeToFile.VideoWorkIsAborted += SaveToVideoIsAborted;

                           // Show save file dialog
                           var suggestedFileName = VisualizationNameProvider.GenerateCompositeFileNameString(
                               HeatmapVisible,
                               GazePlotVisible,
                               HeatmapText,
                               GazePlotText,
                               GetAbsoluteTimelinePosition(LowerTimelineValue),
                               ScreenCapture);
                           // Windows Forms dialog whose initial folder is the last export folder
                           // stored in settings.
                           var sfd = new System.Windows.Forms.SaveFileDialog
                           {
                               OverwritePrompt = true,
                               FileName = suggestedFileName,
                               AddExtension = true,
                               Filter = Utilities.DefaultVideoFilter,
                               DefaultExt = Utilities.DefaultVideoExtension,
                               FilterIndex = 0,
                               InitialDirectory = SettingsStore.Instance.GetValueOrDefault<string>(GazeViewerSettings.VideoExportFolder)
                           };
                           // FileName is read even after a cancel, but it is used only when
                           // dialogShown is true.
                           var dialogShown = sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                           var outputFile = sfd.FileName;

                           // Progress<T> captures the synchronization context current at creation,
                           // here the GUI thread, so reports from the export are posted back to it
                           // and may set bound properties.
                           var progress =
                               new Progress<double>(percent => { VideoExportProgressValue = percent; });
                           var statusProgress =
                               new Progress<string>(status => { VideoExportStatusProgressText = status; });
                           var indeterminateProgress =
                               new Progress<bool>(
                                   isIndeterminate =>
                                   {
                                       VideoExportProgressIsIndeterminate = isIndeterminate;
                                   });

                           // Define if progress bar is visible on start
                           VideoExportProgressIsIndeterminate = false;

                           // The chosen folder is persisted before the in-use check, so it is
                           // remembered even when the export is refused.
                           if (dialogShown)
                           {
                               SettingsStore.Instance.StoreValue(GazeViewerSettings.VideoExportFolder, Path.GetDirectoryName(outputFile));
                               SettingsStorageHandler.WriteSettingsToFile(SettingsStore.Instance);

                               var fileInfo = new FileInfo(outputFile);
                               // A target file in use stops the export with an error box.
                               if (fileInfo.IsFileInUse())
                               {
                                   MessageBox.Show(SaveErrorFileInUse, ApplicationName, MessageBoxButton.OK,
                                       MessageBoxImage.Hand);
                                   return;
                               }

                               // A true result is treated as an export that has started;
                               // completion or abort arrives later through the handlers subscribed
                               // above.
                               var saveToVideoResult = _visualizeToFile.SaveVideo(
                                   _dataRecorder,
                                   LowerTimelineValue,
                                   UpperTimelineValue,
                                   MapTimeLineIntervalToRecordingTimeInterval(LowerTimelineValue, UpperTimelineValue),
                                   outputFile,
                                   HeatmapVisible,
                                   GazePlotVisible,
                                   ProfileText,
                                   progress,
                                   statusProgress,
                                   indeterminateProgress);
                               // Marks the export as running, which disables both save buttons
                               // until SaveToVideoIsDone or SaveToVideoIsAborted clears
                               // IsVideoExportInProgress.
                               if (saveToVideoResult)
                               {
                                   VideoOutputPath = outputFile;
                                   SaveVideoButtonText = SavingVideoString;
                                   VideoExportStatusText = VideoExportStatusExporting;
                                   IsExportProgressVisible = true;
                                   IsVideoExportInProgress = true;
                               }
                               StatisticsProxy.Instance.Record("save.video", Level.TobiiUsage, saveToVideoResult, _dataRecorder.CurrentRecordingId, HeatmapVisible, GazePlotVisible);
                           }
                       }));
            }
        }

        public ICommand HideExportProgressCommand
        {
            get
            {
                return _hideExportProgressCommand
                       ?? (_hideExportProgressCommand = new DelegateCommand(() =>
                       {
                           // Hides the progress panel without touching the export itself.
                           IsExportProgressVisible = false;
                       }));
            }
        }

        public ICommand CancelExportCommand
        {
            get
            {
                return _cancelExportCommand
                       ?? (_cancelExportCommand = new DelegateCommand(() =>
                       {
                           // Aborting leads to SaveToVideoIsAborted through the event subscribed
                           // in SaveVideoCommand.
                           _visualizeToFile.AbortVideoWork();
                       }));
            }
        }

        public ICommand TimelineMousePressedCommand
        {
            get
            {
                return _timelineMousePressedCommand
                       ?? (_timelineMousePressedCommand = new DelegateCommand(() =>
                       {
                           // A left press over a range handle or the track starts a range drag:
                           // the middle value is remembered, the position handle hidden, and the
                           // screenshot switched to the lower handle's time if that handle is
                           // under the mouse, otherwise to the upper handle's time. Both overlays
                           // are then cleared so old images are not drawn over the changing range.
                           if (Mouse.LeftButton == MouseButtonState.Pressed)
                           {
                               if (IsMouseOverLowerBoundaryHandle ||
                                   IsMouseOverUpperBoundaryHandle ||
                                   IsMouseOverTrack)
                               {
                                   // Restored or clamped by TimelineMouseReleasedCommand.
                                   _previousMiddleTimelineValue = MiddleTimelineValue;
                                   OutdatedHeatmap = false;
                                   OutdatedGazePlot = false;
                                   PositionHandleVisible = false;
                                   UpdateScreenshot(MapTimelineValueToRecordingTime(IsMouseOverLowerBoundaryHandle ? LowerTimelineValue : UpperTimelineValue));
                               }

                               if (IsMouseOverLowerBoundaryHandle ||
                                   IsMouseOverUpperBoundaryHandle ||
                                   IsMouseOverTrack)
                               {
                                   GazePlotImageSource = null;
                                   HeatmapImageSource = null;
                               }
                           }
                       }));
            }
        }

        public ICommand TimelineMouseReleasedCommand
        {
            get
            {
                return _timelineMouseReleasedCommand
                       ?? (_timelineMouseReleasedCommand = new DelegateCommand(() =>
                       {
                           // Ends a range drag: both overlays are marked outdated, the middle
                           // handle is put back and shown, and screenshot and overlays are
                           // regenerated at the middle position.
                           if (Mouse.LeftButton == MouseButtonState.Released)
                           {
                               if (IsMouseOverLowerBoundaryHandle ||
                                   IsMouseOverUpperBoundaryHandle ||
                                   IsMouseOverTrack)
                               {
                                   OutdatedHeatmap = true;
                                   OutdatedGazePlot = true;
                                   // Only when the press hid the handle. The remembered middle
                                   // value is clamped into the new range: with 0.4 remembered,
                                   // range [0.5, 0.9] gives 0.5, range [0.1, 0.3] gives 0.3, and
                                   // range [0.2, 0.8] restores 0.4.
                                   if (!PositionHandleVisible)
                                   {
                                       if (UpperTimelineValue <= _previousMiddleTimelineValue)
                                       {
                                           MiddleTimelineValue = UpperTimelineValue;
                                       }
                                       else if (LowerTimelineValue >= _previousMiddleTimelineValue)
                                       {
                                           MiddleTimelineValue = LowerTimelineValue;
                                       }
                                       else
                                       {
                                           MiddleTimelineValue = _previousMiddleTimelineValue;
                                       }
                                   }

                                   // Shown before the updates because UpdateHeatmap and
                                   // UpdateGazePlot discard their results while the position
                                   // handle is hidden.
                                   PositionHandleVisible = true;

                                   // Overlays are requested before the screenshot is replaced;
                                   // they only require that some non-default screenshot is
                                   // present.
                                   var recordingTimestamp = MapTimelineValueToRecordingTime(MiddleTimelineValue);
                                   UpdateGazePlot(recordingTimestamp);
                                   UpdateHeatmap(recordingTimestamp);
                                   UpdateScreenshot(recordingTimestamp);
                               }
                           }
                       }));
            }
        }

        public ICommand TimelineKeyReleasedCommand
        {
            get
            {
                return _timelineKeyReleasedCommand
                       ?? (_timelineKeyReleasedCommand = new DelegateCommand(() =>
                       {
                           // Key moves of the slider re-arm the debounce timer, so overlays are
                           // rebuilt 200 ms after the last key release.
                           _positionValueTimer.Change(PositionValueTimerDelay, Timeout.Infinite);
                       }));
            }
        }

        #endregion

        #region [  Public fields  ]

        public bool IsExportProgressVisible
        {
            get
            {
                return _isExportProgressVisible;
            }
            set
            {
                // A notification is raised only on an actual change.
                if (value != _isExportProgressVisible)
                {
                    _isExportProgressVisible = value;
                    NotifyPropertyChanged(() => IsExportProgressVisible);
                }
            }
        }

        public bool IsVideoExportInProgress
        {
            get
            {
                return _isVideoExportInProgress;
            }
            set
            {
                // Export state also drives both save buttons: true disables them and false enables
                // them again.
                if (value != _isVideoExportInProgress)
                {
                    _isVideoExportInProgress = value;
                    IsSaveImageEnabled = !value;
                    IsSaveVideoEnabled = !value;
                    NotifyPropertyChanged(() => IsVideoExportInProgress);
                }
            }
        }

        public string VideoOutputPath
        {
            get
            {
                return _videoOutputPath;
            }
            set
            {
                if (value != _videoOutputPath)
                {
                    _videoOutputPath = value;
                    NotifyPropertyChanged(() => VideoOutputPath);
                }
            }
        }

        // Timeline properties

        public double LowerTimelineValue
        {
            get
            {
                return _timelineSelectionStartInRelativeTime;
            }
            set
            {
                // Clamped to at most the upper value: with upper 0.5, setting 0.7 stores 0.5.
                // SelectionEndTime is raised here because it is computed from this lower value.
                _timelineSelectionStartInRelativeTime = value < UpperTimelineValue ? value : UpperTimelineValue;

                NotifyPropertyChanged(() => LowerTimelineValue);
                NotifyPropertyChanged(() => TimelineStartText);
                NotifyPropertyChanged(() => SelectionEndTime);
                NotifyPropertyChanged(() => SelectionLength);

                // The task only hands the work to the GUI thread at Background priority, so the
                // setter returns at once and rapid handle moves queue behind input and rendering.
                Task.Factory.StartNew(() =>
                {
                    InvokeOnDispatcher(DispatcherPriority.Background, () =>
                    {
                        SetGazePlotAndHeatmapInterval(MapTimeLineIntervalToRecordingTimeInterval(LowerTimelineValue, UpperTimelineValue));

                        // During a range drag the screenshot follows the lower handle.
                        if (!PositionHandleVisible)
                        {
                            UpdateScreenshot(MapTimelineValueToRecordingTime(LowerTimelineValue));
                        }

                        if (!IsVideoExportInProgress)
                        {
                            ResetSaveButtonTexts();
                        }
                    });
                });
            }
        }

        public double MiddleTimelineValue
        {
            get
            {
                return _positionValue;
            }
            set
            {
                // Clamped into the selected range: with range [0.2, 0.6], setting 0.9 stores 0.6
                // and 0.1 stores 0.2.
                if (value < LowerTimelineValue)
                {
                    _positionValue = LowerTimelineValue;
                }
                else if (value > UpperTimelineValue)
                {
                    _positionValue = UpperTimelineValue;
                }
                else
                {
                    _positionValue = value;
                }

                NotifyPropertyChanged(() => MiddleTimelineValue);
                NotifyPropertyChanged(() => TimelinePositionText);

                // Only while the position handle is shown: the screenshot updates right away
                // unless an animation runs, and overlay regeneration is left to the debounce
                // timer, re-armed here, so rapid moves cause one rebuild.
                if (PositionHandleVisible)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Read inside the task, so it reflects the middle value at the moment the
                        // task runs.
                        var timestamp = MapTimelineValueToRecordingTime(MiddleTimelineValue);
                        _positionValueTimer.Change(PositionValueTimerDelay, Timeout.Infinite);
                        InvokeOnDispatcher(DispatcherPriority.Background, () =>
                        {
                            if (_animationHandler != null && !_animationHandler.AnimationInProgress)
                            {
                                UpdateScreenshot(timestamp);
                            }
                            if (!IsVideoExportInProgress)
                            {
                                ResetSaveButtonTexts();
                            }
                        });
                    });
                }
            }
        }

        public double UpperTimelineValue
        {
            get
            {
                return _timelineSelectionEndInRelativeTime;
            }
            set
            {
                // Clamped to at least the lower value: with lower 0.4, setting 0.3 stores 0.4.
                // Otherwise mirrors LowerTimelineValue, showing the upper handle's screenshot
                // during a drag.
                _timelineSelectionEndInRelativeTime = value > LowerTimelineValue ? value : LowerTimelineValue;

                NotifyPropertyChanged(() => UpperTimelineValue);
                NotifyPropertyChanged(() => TimelineEndText);
                NotifyPropertyChanged(() => SelectionLength);

                Task.Factory.StartNew(() =>
                {
                    InvokeOnDispatcher(DispatcherPriority.Background, () =>
                    {
                        SetGazePlotAndHeatmapInterval(MapTimeLineIntervalToRecordingTimeInterval(LowerTimelineValue, UpperTimelineValue));

                        if (!PositionHandleVisible)
                        {
                            UpdateScreenshot(MapTimelineValueToRecordingTime(UpperTimelineValue));
                        }

                        if (!IsVideoExportInProgress)
                        {
                            ResetSaveButtonTexts();
                        }
                    });
                });
            }
        }

        public string TimelineStartText
        {
            get
            {
                // Elapsed time from the recording start at the lower handle, formatted by
                // FormatTimeSpan.
                return FormatTimeSpan(GetRelativeTimelinePosition(LowerTimelineValue));
            }
        }

        public string TimelinePositionText
        {
            get
            {
                return FormatTimeSpan(GetRelativeTimelinePosition(MiddleTimelineValue));
            }
        }

        public string TimelineEndText
        {
            get
            {
                return FormatTimeSpan(GetRelativeTimelinePosition(UpperTimelineValue));
            }
        }

        public string TotalRecordingLength
        {
            get
            {
                // The recording length itself, in the same format as the handle texts.
                return FormatTimeSpan(_dataRecorder.RecordingLength);
            }
        }

        public string SelectionLength
        {
            get
            {
                var format = new StringBuilder();
                // A custom TimeSpan format with the localized abbreviations as quoted literals: a
                // 75 s selection shows 1, the minutes abbreviation, 15 and the seconds
                // abbreviation. The m specifier gives only the minutes component, 0 to 59.
                format.Append("{0:m' " + MinutesAbbreviation + " 's' " + SecondsAbbreviation + "'}");

                return
                    format.ToString().FormatInvariantCulture(GetRelativeTimelinePosition(UpperTimelineValue) - GetRelativeTimelinePosition(LowerTimelineValue));
            }
        }

        public string SelectionEndTime
        {
            get
            {
                // Formatted by GenerateTimeString from the absolute date and time at the lower
                // handle.
                return VisualizationNameProvider.GenerateTimeString(GetAbsoluteTimelinePosition(LowerTimelineValue));
            }
        }

        public string VisualizationTypeText
        {
            get
            {
                // Raised again whenever visibility or enabled flags change and on a culture
                // change.
                return VisualizationNameProvider.GenerateDescriptionString(HeatmapVisible, GazePlotVisible, HeatmapText, GazePlotText, ScreenCapture);
            }
        }

        public string SaveImageButtonText
        {
            get
            {
                return _saveImageButtonText;
            }
            set
            {
                // Equal strings are ignored so repeated resets raise no notification.
                if (_saveImageButtonText == value)
                {
                    return;
                }

                _saveImageButtonText = value;
                NotifyPropertyChanged(() => SaveImageButtonText);
            }
        }

        public string SaveVideoButtonText
        {
            get
            {
                return _saveVideoButtonText;
            }
            set
            {
                if (_saveVideoButtonText == value)
                {
                    return;
                }

                _saveVideoButtonText = value;
                NotifyPropertyChanged(() => SaveVideoButtonText);
            }
        }

        public string VideoExportStatusText
        {
            get
            {
                return _videoExportStatusText;
            }
            set
            {
                if (_videoExportStatusText == value)
                {
                    return;
                }

                _videoExportStatusText = value;
                NotifyPropertyChanged(() => VideoExportStatusText);
            }
        }

        public string VideoExportStatusProgressText
        {
            get
            {
                return _videoExportStatusProgressText;
            }
            set
            {
                if (_videoExportStatusProgressText == value)
                {
                    return;
                }

                _videoExportStatusProgressText = value;
                NotifyPropertyChanged(() => VideoExportStatusProgressText);
            }
        }

        public double VideoExportProgressValue
        {
            get
            {
                return _videoExportProgressValue;
            }
            set
            {
                // Updated during an export through the Progress<double> created in
                // SaveVideoCommand.
                _videoExportProgressValue = value;
                NotifyPropertyChanged(() => VideoExportProgressValue);
            }
        }

        public bool VideoExportProgressIsIndeterminate
        {
            get
            {
                return _videoExportProgressIsIndeterminate;
            }
            set
            {
                if (_videoExportProgressIsIndeterminate == value)
                {
                    return;
                }
                _videoExportProgressIsIndeterminate = value;

                NotifyPropertyChanged(() => VideoExportProgressIsIndeterminate);
            }
        }

        public string SoundButtonText
        {
            get
            {
                return _soundStatusText;
            }
            set
            {
                if (_soundStatusText == value)
                {
                    return;
                }
                _soundStatusText = value;
                NotifyPropertyChanged(() => SoundButtonText);
            }
        }

        public bool IsDirty
        {
            get
            {
                // Compares the visible overlays and the selected absolute start and end times with
                // the state stored after the last successful save; used by CloseCommand and
                // ShutdownObjection.
                var features = GetActiveFeatures();
                var startTime = GetAbsoluteTimelinePosition(LowerTimelineValue);
                var endTime = GetAbsoluteTimelinePosition(UpperTimelineValue);
                return _saveStateHelper.IsDirty(features, startTime, endTime);
            }
        }

        #endregion

        #region [  Private properties  ]

        private bool IsInterfaceEnabled
        {
            get
            {
                return _isInterfaceEnabled;
            }
            // One switch for the whole UI: every feature, button and timeline flag takes the same
            // value. Turned off by UpdateScreenshot when no screenshot can be loaded and on by
            // Show; turning it off also clears both overlay images through the enabled setters.
            set
            {
                IsHeatmapEnabled = value;
                IsGazePlotEnabled = value;
                IsAnimationEnabled = value;
                IsSaveImageEnabled = value;
                IsSaveVideoEnabled = value;
                IsAudioEnabled = value;

                IsTimelineEnabled = value;
                PositionHandleVisible = value;

                RangeHandlesVisible = value;

                if (!value)
                {
                    _saveStateHelper.Disable();
                }
                _isInterfaceEnabled = value;
                NotifyPropertyChanged(() => IsInterfaceEnabled);
            }
        }

        private Heatmap Heatmap
        {
            get
            {
                // Built lazily from the recorder at the configured heatmap resolution and kept
                // until a recording stops; stays null without a recorder.
                if (_heatmap == null && _dataRecorder != null)
                {
                    _heatmap = _dataRecorder.CreateHeatmap(_settingsHelper.HeatmapResolution);
                }

                return _heatmap;
            }
        }

        private GazePlot GazePlot
        {
            get
            {
                // Same lazy pattern as Heatmap, sized with the full display size from settings.
                return _gazePlot ?? (_gazePlot = _dataRecorder != null ? _dataRecorder.CreateGazePlot(_settingsHelper.FullSize) : null);
            }
        }

        // translations
        private string SaveImageString { get { return _localizedResourceManager.GetTranslation("Visualization.Image.Save"); } }
        /// <summary>
        /// Each translation property looks its key up on every read, so texts follow a culture
        /// change as soon as their bindings are raised again.
        /// </summary>
        private string SavedImageString { get { return _localizedResourceManager.GetTranslation("Visualization.Image.Saved"); } }
        private string SaveVideoString { get { return _localizedResourceManager.GetTranslation("Visualization.Video.Save"); } }
        private string SavingVideoString { get { return _localizedResourceManager.GetTranslation("Visualization.Video.Saving"); } }
        private string SavedVideoString { get { return _localizedResourceManager.GetTranslation("Visualization.Video.Saved"); } }
        private string SoundOnString { get { return _localizedResourceManager.GetTranslation("Visualization.Sound.Off"); } }
        private string SoundOffString { get { return _localizedResourceManager.GetTranslation("Visualization.Sound.On"); } }
        private string VideoExportStatusExporting { get { return _localizedResourceManager.GetTranslation("Visualization.Video.Exporting"); } }
        private string VideoExportStatusSuccess { get { return _localizedResourceManager.GetTranslation("Visualization.Video.Export.Success"); } }
        private string VideoExportStatusAborted { get { return _localizedResourceManager.GetTranslation("Visualization.Video.Export.Abort"); } }
        private string ApplicationName { get { return _localizedResourceManager.GetTranslation("Application.GazeViewer.Name"); } }
        private string CloseDuringExportingWarning { get { return _localizedResourceManager.GetTranslation("Visualization.Close.Warning.Exporting"); } }
        private string CloseWithUnsavedChangesWarning { get { return _localizedResourceManager.GetTranslation("Visualization.Close.Warning.UnSavedChanges"); } }
        private string ScreenCapture { get { return _localizedResourceManager.GetTranslation("Visualization.ScreenCapture"); } }
        private string HeatmapText { get { return _localizedResourceManager.GetTranslation("HeatMap.Capitalized"); } }
        private string GazePlotText { get { return _localizedResourceManager.GetTranslation("GazePlot.Capitalized"); } }
        private string SaveErrorFileInUse { get { return _localizedResourceManager.GetTranslation("Error.Save.VideoInUse"); } }
        private string MinutesAbbreviation { get { return _localizedResourceManager.GetTranslation("Visualization.Minutes.Abbreviation"); } }
        private string SecondsAbbreviation { get { return _localizedResourceManager.GetTranslation("Visualization.Seconds.Abbreviation"); } }

        #endregion

        #region [  Public methods  ]

        public void Show()
        {
            _liveGaze.IsTraceEnabled = false;

            // Prepares the window for a finished recording and shows it maximized. The screenshot
            // is loaded before the overlays because UpdateHeatmap and UpdateGazePlot do nothing
            // without a non-default screenshot.
            _saveStateHelper.Initialize();

            // Everything is enabled first; the lines below narrow audio, buttons, timeline and
            // overlays to what the recording provides.
            IsInterfaceEnabled = true;

            // Check if the audio file is configured for playback

            IsAudioEnabled = (_dataRecorder != null && _dataRecorder.AudioEnabled);
            IsAudioOn = IsAudioEnabled;
            SoundButtonText = IsAudioEnabled && IsAudioOn ? SoundOnString : SoundOffString;

            // Animation, saving and the timeline require at least one captured screenshot.
            var areButtonsActive = !ScreenshotPropertiesList.Instance.IsEmpty;
            IsAnimationEnabled = areButtonsActive;
            IsSaveImageEnabled = areButtonsActive;
            IsSaveVideoEnabled = areButtonsActive;

            IsTimelineEnabled = IsAnimationEnabled;

            // Fields are written directly to reset the range to the full recording with the middle
            // handle at the end without running the setters' background updates; the notifications
            // below refresh the view.
            _positionValue = 1.0;
            _timelineSelectionStartInRelativeTime = 0.0;
            _timelineSelectionEndInRelativeTime = 1.0;

            ProfileText = _dataRecorder != null ? _dataRecorder.UserName : null;

            NotifyPropertyChanged(() => LowerTimelineValue);
            NotifyPropertyChanged(() => MiddleTimelineValue);
            NotifyPropertyChanged(() => UpperTimelineValue);
            NotifyPropertyChanged(() => TimelineStartText);
            NotifyPropertyChanged(() => TimelinePositionText);
            NotifyPropertyChanged(() => TimelineEndText);
            NotifyPropertyChanged(() => TotalRecordingLength);
            NotifyPropertyChanged(() => SelectionEndTime);
            NotifyPropertyChanged(() => SelectionLength);
            NotifyPropertyChanged(() => IsAudioEnabled);

            ResetSaveButtonTexts();

            // With the full range this spans the recording interval from start to end, and its end
            // selects the last screenshot.
            var initialInterval = MapTimeLineIntervalToRecordingTimeInterval(LowerTimelineValue, UpperTimelineValue);
            UpdateScreenshot(initialInterval.End);

            SetGazePlotAndHeatmapInterval(initialInterval);
            UpdateGazePlot(initialInterval.End);
            UpdateHeatmap(initialInterval.End);

            // An overlay with no data is disabled, which also hides it; visibility is set after
            // enabling because the visibility setters require it.
            IsHeatmapEnabled = Heatmap != null && Heatmap.HasData();
            HeatmapVisible = IsHeatmapEnabled;
            IsGazePlotEnabled = GazePlot != null && GazePlot.HasData();
            GazePlotVisible = IsGazePlotEnabled;

            // Removed, then added, so repeated Show calls do not attach the closing interceptor
            // twice.
            _window.Closing -= WindowOnClosing;
            _window.Closing += WindowOnClosing;
            _window.Show();
            _window.WindowState = WindowState.Maximized;
            _window.Activate();
        }

        public void Hide()
        {
            // The closing interceptor is detached before hiding; Show attaches it again.
            _window.Closing -= WindowOnClosing;
            _window.Hide();
        }

        public void Close()
        {
            // Detached first so this programmatic close is not cancelled by WindowOnClosing; the
            // close itself is queued on the GUI dispatcher.
            _window.Closing -= WindowOnClosing;
            _dispatcher.BeginInvoke(new Action(() => { _window.Close(); }));
        }

        public bool ShutdownObjection()
        {
            // Unsaved changes are the only reason to object to shutdown.
            return IsDirty;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region [  Internal methods  ]

        internal BitmapImage LoadImage(ScreenshotProperties screenshotProperties)
        {
            // Loads a screenshot into a bitmap, returning null when the properties are null, the
            // file does not exist, or reading throws; read failures are logged.
            _loadedImage = new BitmapImage();
            bool isImageLoaded = false;

            if (screenshotProperties == null || !File.Exists(screenshotProperties.Path))
            {
                return null;
            }

            try
            {
                // These may throw FileNotFoundException if the screenshot file has been removed
                using (FileStream localFile = File.OpenRead(screenshotProperties.Path))
                {
                    _loadedImage.BeginInit();
                    // OnLoad makes EndInit read the whole stream, so the bitmap stays usable after
                    // the using block closes the file.
                    _loadedImage.CacheOption = BitmapCacheOption.OnLoad;
                    _loadedImage.StreamSource = localFile;
                    _loadedImage.EndInit();
                    isImageLoaded = true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Could not load _loadedImage.", e);
            }

            if (!isImageLoaded)
            {
                return null;
            }

            return _loadedImage;
        }

        internal void InvokeOnDispatcher(DispatcherPriority priority, Action action)
        {
            // Dispatcher.Invoke is synchronous: a worker task calling this blocks until the action
            // has run on the GUI thread.
            _dispatcher.Invoke(priority, action);
        }

        internal TimeInterval MapTimeLineIntervalToRecordingTimeInterval(
            double lowerTimelineValue,
            double upperTimelineValue)
        {
            // Maps both handles to recording timestamps; without a recorder or interval the widest
            // interval, long.MinValue to long.MaxValue, is returned.
            if (_dataRecorder != null && _dataRecorder.RecordingInterval != null)
            {
                var startTime = MapTimelineValueToRecordingTime(lowerTimelineValue);
                var endTime = MapTimelineValueToRecordingTime(upperTimelineValue);

                return new TimeInterval(startTime, endTime);
            }
            return new TimeInterval(long.MinValue, long.MaxValue);
        }

        internal long MapTimelineValueToRecordingTime(double timelineValue)
        {
            // Linear mapping Start + (End - Start) * value, truncated to long: an interval from
            // 1000 to 5000 and value 0.25 give 1000 + 4000 * 0.25 = 2000. Without a recorder or
            // interval the result is long.MinValue.
            if (_dataRecorder == null || _dataRecorder.RecordingInterval == null)
            {
                return long.MinValue;
            }

            long recordingLength = _dataRecorder.RecordingInterval.End - _dataRecorder.RecordingInterval.Start;
            return (long)(_dataRecorder.RecordingInterval.Start + (recordingLength * timelineValue));
        }

        internal void UpdateScreenshot(long timestamp)
        {
            ScreenshotPropertiesList screenshotPropertiesList = ScreenshotPropertiesList.Instance;
            // Shows the screenshot nearest the timestamp and falls back to earlier ones when a
            // file cannot be loaded; when none loads, the default image is shown and the whole
            // interface disabled.
            int index = screenshotPropertiesList.FindClosestIndex(timestamp);

            BitmapImage loadedImage = null;
            ScreenshotProperties screenshotProperties = null;

            // Walks backwards from the closest index: if index 5 fails to load, 4 is tried, and so
            // on; a negative index ends the search without an image.
            while (screenshotProperties == null || loadedImage == null)
            {
                if (index < 0)
                {
                    break;
                }
                screenshotProperties = screenshotPropertiesList.Get(index--);
                ScreenshotProperties local = screenshotProperties;
                loadedImage = LoadImage(local);
            }

            if (loadedImage == null)
            {
                ScreenshotImageSource = Utilities.DefaultImage;
                IsInterfaceEnabled = false;
                return;
            }

            ScreenshotImageSource = loadedImage;
        }

        internal void UpdateHeatmap(long timestamp)
        {
            // Skipped without a real screenshot, so nothing is generated while only the default
            // image shows.
            if (ScreenshotImageSource != null && !(ScreenshotImageSource.Equals(Utilities.DefaultImage)))
            {
                // Stops generation still running from an earlier request before starting a new
                // one.
                _heatmapImageBuilder.StopGeneratingImage();

                Task.Factory.StartNew(() =>
                {
                    // Generation runs on a worker task; a null result leaves the current image in
                    // place.
                    var generatedHeatmap =
                        _heatmapImageBuilder.GenerateImage(
                            Heatmap.GenerateHeatmapImage().ConstructHeatmapForStaticFrame(timestamp));

                    if (generatedHeatmap != null)
                    {
                        // Frozen so an image created on a worker thread can be used on the GUI
                        // thread.
                        generatedHeatmap.Freeze();

                        InvokeOnDispatcher(DispatcherPriority.Send, () =>
                        {
                            // The result is dropped if an animation started or a range drag hid
                            // the position handle in the meantime.
                            if (_animationHandler != null && !_animationHandler.AnimationInProgress && PositionHandleVisible)
                            {
                                HeatmapImageSource = generatedHeatmap;
                            }
                        });
                    }
                    // The outdated marker is cleared even when no image was produced.
                    OutdatedHeatmap = false;
                });
            }
        }

        internal void UpdateGazePlot(long timestamp)
        {
            // Same flow as UpdateHeatmap, for the gaze plot, with the builder's opacity set before
            // each static generation.
            if (ScreenshotImageSource != null && !(ScreenshotImageSource.Equals(Utilities.DefaultImage)))
            {
                _gazePlotImageBuilder.Opacity = 160;
                _gazePlotImageBuilder.StopGeneratingGazePlotImage();

                Task.Factory.StartNew(() =>
                {
                    var generatedGazePlot =
                        _gazePlotImageBuilder.GenerateImage(
                            GazePlot.GenerateGazePlotImage().ConstructGazePlotForStaticFrame(timestamp));

                    if (generatedGazePlot != null)
                    {
                        generatedGazePlot.Freeze();

                        InvokeOnDispatcher(DispatcherPriority.Send, () =>
                        {
                            if (_animationHandler != null &&
                                !_animationHandler.AnimationInProgress &&
                                PositionHandleVisible)
                            {
                                GazePlotImageSource = generatedGazePlot;
                            }
                        });
                    }
                    OutdatedGazePlot = false;
                });
            }
        }

        #endregion

        #region [  Private methods  ]

        private void ResetSaveButtonTexts()
        {
            // Resets both save labels to their plain action texts.
            SaveImageButtonText = SaveImageString;
            SaveVideoButtonText = SaveVideoString;
        }

        private void StoreCurrentState(SaveStateHelper saveStateHelper)
        {
            // Records the visible overlays and the absolute range so IsDirty can compare against
            // them later.
            var features = GetActiveFeatures();
            var startTime = GetAbsoluteTimelinePosition(LowerTimelineValue);
            var endTime = GetAbsoluteTimelinePosition(UpperTimelineValue);
            saveStateHelper.StoreData(features, startTime, endTime);
        }

        private SaveStateHelper.Features GetActiveFeatures()
        {
            // Flags combine: with both overlays visible the result is Heatmap | GazePlot, and
            // hidden overlays add nothing.
            var result = SaveStateHelper.Features.None;
            if (HeatmapVisible)
            {
                result |= SaveStateHelper.Features.Heatmap;
            }
            if (GazePlotVisible)
            {
                result |= SaveStateHelper.Features.GazePlot;
            }
            return result;
        }

        private void OnViewTransitionRequested(ViewTransition viewTransition)
        {
            // Copied to a local so an unsubscribe on another thread between the null check and the
            // call cannot cause a null reference.
            var viewTransitionRequested = ViewTransitionRequested;
            if (viewTransitionRequested != null)
            {
                viewTransitionRequested(this, new ViewTransitionRequestedEventArgs(viewTransition));
            }
        }

        private void SaveToVideoIsDone(object sender, EventArgs args)
        {
            // Export finished: labels show success, IsVideoExportInProgress re-enables the save
            // buttons, and the current state counts as saved.
            SaveVideoButtonText = SavedVideoString;
            VideoExportStatusText = VideoExportStatusSuccess;
            IsVideoExportInProgress = false;

            StoreCurrentState(_saveStateHelper);
        }

        private void SaveToVideoIsAborted(object sender, EventArgs eventArgs)
        {
            // Unlike completion, an abort does not store the current state.
            SaveVideoButtonText = SaveVideoString;
            VideoExportStatusText = VideoExportStatusAborted;
            IsVideoExportInProgress = false;
        }

        private void SaveToVideoIsAbortedBeforeNewRecording(object sender, EventArgs e)
        {
            // One-shot handler attached by CloseCommand: it detaches itself and then leaves for a
            // new recording once the export has aborted.
            _visualizeToFile.VideoWorkIsAborted -= SaveToVideoIsAbortedBeforeNewRecording;
            NewRecording();
        }

        private void WindowOnClosing(object sender, CancelEventArgs e)
        {
            // Turns the window's close button into CloseCommand: the close is always cancelled,
            // and leaving happens through NewRecording's view transition instead.
            e.Cancel = true;
            CloseCommand.Execute(null);
        }

        private void NewRecording()
        {
            // Discards the current visualization: stops animation, clears images, the screenshot
            // list and the recording's screenshot, exported-video and audio paths, resets the
            // timeline to the full range, and posts a request to show the recorder.
            if (AnimationInProgress)
            {
                _animationHandler.StopAnimation();
            }

            ScreenshotImageSource = null;
            HeatmapImageSource = null;
            GazePlotImageSource = null;

            ScreenshotPropertiesList.Instance.Clear();
            Utilities.EmptyDirectory(Utilities.GetScreenshotsDirectoryName(_dataRecorder.CurrentRecordingId));
            Utilities.EmptyDirectory(Utilities.GetExportedVideoScreenshotsDirectoryName(_dataRecorder.CurrentRecordingId));
            Utilities.EmptyDirectory(Utilities.GetAudioFilePath(_dataRecorder.CurrentRecordingId));

            // Lower first, then upper: each setter clamps against the other, and 0.0 followed by
            // 1.0 is valid from any earlier range, such as [0.3, 0.6].
            LowerTimelineValue = 0.0;
            UpperTimelineValue = 1.0;
            MiddleTimelineValue = UpperTimelineValue;
            IsExportProgressVisible = false;

            // Detached so the view switch is not intercepted by WindowOnClosing.
            _window.Closing -= WindowOnClosing;
            // Queued with BeginInvoke, so the transition runs after the current command has
            // returned.
            _dispatcher.BeginInvoke(new Action(() => { OnViewTransitionRequested(ViewTransition.ShowRecorder); }));
        }

        private void SetGazePlotAndHeatmapInterval(TimeInterval timeInterval)
        {
            // The interval is applied only when it differs. Both lazy properties are read here, so
            // the objects are created on first use.
            if (!GazePlot.TimeInterval.Equals(timeInterval))
            {
                GazePlot.SetTimeInterval(timeInterval);
            }

            if (!Heatmap.TimeInterval.Equals(timeInterval))
            {
                Heatmap.SetTimeInterval(timeInterval);
            }
        }

        private void UpdateAnimationHandler()
        {
            // Fresh players are generated from the current data before each animation.
            _animationHandler.HeatmapPlayer = Heatmap.GenerateHeatmapPlayer();
            _animationHandler.GazePlotPlayer = GazePlot.GenerateGazePlotPlayer();
        }

        private void StopGeneratingHeatmap()
        {
            // Cancels heatmap generation still running in the builder.
            _heatmapImageBuilder.StopGeneratingImage();
        }

        private void StopGeneratingGazePlot()
        {
            _gazePlotImageBuilder.StopGeneratingGazePlotImage();
        }

        private DateTime GetAbsoluteTimelinePosition(double normalizedTime)
        {
            // Recording start plus that share of its length: for a 120 s recording, 0.5 yields the
            // start time plus 60 s.
            return _dataRecorder.RecordingStartTime +
                   new TimeSpan((long)(_dataRecorder.RecordingLength.Ticks * normalizedTime));
        }

        private TimeSpan GetRelativeTimelinePosition(double normalizedTime)
        {
            // Elapsed time from the recording start: 0.25 of 80 s is 20 s.
            return new TimeSpan((long)(_dataRecorder.RecordingLength.Ticks * normalizedTime));
        }

        private string FormatTimeSpan(TimeSpan timeSpan)
        {
            // The format string is built first: {0:mm':'ss} normally, {0:mm':'ss'.'fff} for
            // recordings under one second. So 83.5 s shows as 01:23, while 0.4 s of a 0.8 s
            // recording shows as 00:00.400.
            return "{{0:{0}{1}}}".FormatInvariantCulture("mm':'ss",
                _dataRecorder.RecordingLength < TimeSpan.FromSeconds(1) ? @"'.'fff" : String.Empty).FormatInvariantCulture(timeSpan);
        }

        private void OnPositionValueTimerElapsed(object obj)
        {
            // Disarmed at the start of every tick, so each arming gives one callback only and a
            // re-arm made while this callback runs is kept.
            _positionValueTimer.Change(Timeout.Infinite, Timeout.Infinite);

            // Overlays are regenerated only while the middle handle is shown and no animation
            // runs; the flags mark the current overlays outdated until the generation tasks clear
            // them.
            if (PositionHandleVisible && _animationHandler != null && !_animationHandler.AnimationInProgress)
            {
                OutdatedHeatmap = true;
                OutdatedGazePlot = true;

                var timestamp = MapTimelineValueToRecordingTime(MiddleTimelineValue);

                // The callback runs on a thread-pool thread, so the overlay updates are invoked on
                // the GUI thread.
                InvokeOnDispatcher(DispatcherPriority.Send, () =>
                {
                    UpdateGazePlot(timestamp);
                    UpdateHeatmap(timestamp);
                });
            }
        }

        private void AnimationStartedHandler(object sender, EventArgs args)
        {
            // Marks the animation as running, which locks the timeline, then starts audio at the
            // lower handle's share of the audio length: with 200 s of audio and lower 0.3,
            // playback starts at 60 s. IsAudioEnabled is checked again inside the invoke.
            AnimationInProgress = true;

            if (IsAudioEnabled)
            {
                InvokeOnDispatcher(DispatcherPriority.Send, () =>
                {
                    if (IsAudioEnabled)
                    {
                        _soundPlayer.Position = TimeSpan.FromMilliseconds(_soundPlayer.Length.TotalMilliseconds * LowerTimelineValue);
                        _soundPlayer.Play();
                    }
                });
            }
        }

        private void AnimationStoppedHandler(object sender, EventArgs args)
        {
            // On stop, audio stops, the middle handle jumps to the upper handle, and static
            // overlays are rebuilt there. Because InvokeOnDispatcher is synchronous, the timestamp
            // is read after the middle value has moved.
            AnimationInProgress = false;
            InvokeOnDispatcher(DispatcherPriority.Send, () =>
            {
                _soundPlayer.Stop();
            });
            InvokeOnDispatcher(DispatcherPriority.Send, () =>
            {
                MiddleTimelineValue = UpperTimelineValue;
            });

            var timestamp = MapTimelineValueToRecordingTime(MiddleTimelineValue);

            InvokeOnDispatcher(DispatcherPriority.Background, () =>
            {
                UpdateGazePlot(timestamp);
            });

            InvokeOnDispatcher(DispatcherPriority.Background, () =>
            {
                UpdateHeatmap(timestamp);
            });
        }

        private void DataRecorderOnRecordingStopped(object sender, EventArgs eventArgs)
        {
            // The next access to Heatmap or GazePlot creates them from the new recording.
            _heatmap = null;
            _gazePlot = null;
        }

        private void Dispose(bool disposeManaged)
        {
            // Only the managed path does work: event subscriptions on the recorder, localization
            // and animation handler are removed, and the timer and exporter are disposed.
            if (disposeManaged)
            {
                if (_dataRecorder != null)
                {
                    _dataRecorder.RecordingStopped -= DataRecorderOnRecordingStopped;
                }

                if (_localizedResourceManager != null)
                {
                    _localizedResourceManager.CultureChanged -= LocalizedResourceManagerOnCultureChanged;
                }

                if (_positionValueTimer != null)
                {
                    _positionValueTimer.Dispose();
                }

                if (_visualizeToFile != null)
                {
                    _visualizeToFile.Dispose();
                }

                if (_animationHandler != null)
                {
                    _animationHandler.AnimationStarted -= AnimationStartedHandler;
                    _animationHandler.AnimationStopped -= AnimationStoppedHandler;
                }
            }
        }

        private void LocalizedResourceManagerOnCultureChanged(object sender, CultureChangedEventArgs eventArgs)
        {
            // Refreshes every text built from translations; the export status returns to the
            // exporting text.
            NotifyPropertyChanged(() => VisualizationTypeText);
            NotifyPropertyChanged(() => SelectionLength);

            SoundButtonText = IsAudioEnabled && IsAudioOn ? SoundOnString : SoundOffString;
            SaveImageButtonText = SaveImageString;
            SaveVideoButtonText = SaveVideoString;
            VideoExportStatusText = VideoExportStatusExporting;
        }

        #endregion
    }
}
