/*
 * Backs the recorder controller window: it binds window placement, the current profile name and
 * recording-state flags, and exposes commands to toggle recording with or without audio, toggle
 * the live gaze trace and log keyboard-shortcut statistics. The data recorder's start and stop
 * events refresh the recording flags, and a stop also requests the visualization view through
 * ViewTransitionRequested. Closing the window is cancelled and turned into a shutdown request. If
 * a recording is running, the recording is stopped first, and the shutdown is requested only after
 * the recorder reports that it has stopped. Dispose detaches the recorder handlers that the
 * constructor attaches.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tobii.GazeViewer.BlendViews.Blend;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.Statistics;
using Tobii.GazeViewer.LiveGaze;
using Tobii.GazeViewer.Recorder;
using Tobii.Licensing.UI.ViewModel;


namespace Tobii.GazeViewer.Visualization.ViewModels
{
    public sealed class ControllerViewModel : ViewModelBase, IDisposable, IViewModel
    {
        /// <summary>
        /// The keyboard variants wait this long after minimizing the window before they toggle
        /// recording.
        /// </summary>
        private const int MillisecondsToDelayRecording = 500;


        #region Fields

        private readonly IDataRecorder _dataRecorder;
        private readonly ILiveGaze _liveGaze;
        private readonly IUserNameProvider _userNameProvider;
        private readonly ControllerWindow _window;
        private double _top;
        private double _left;
        private double _width;
        private double _height;
        private string _currentProfileName;
        private WindowState _windowState;
        private ICommand _showSettingsWindowCommand;
        private ICommand _toggleLiveGazeCommand;
        private ICommand _toggleRecordingWithSoundByKeyboardCommand;
        private ICommand _toggleRecordingWithoutSoundByKeyboardCommand;

        /// <summary>
        /// Like the other command fields, this is created lazily on first read and the same
        /// instance is then returned each time.
        /// </summary>
        private ICommand _recordKeyboardShortcutUsed;

        #endregion


        #region Constructor

        /// <summary>
        /// The profile name is read once here and then kept current through the name-changed event.
        /// Both toggle commands exist before the recorder events are hooked, so the properties that
        /// use them are valid from construction on.
        /// </summary>
        public ControllerViewModel(IDataRecorder dataRecorder, ILiveGaze liveGaze, IUserNameProvider userNameProvider, ControllerWindow window)
        {
            _dataRecorder = dataRecorder;
            _liveGaze = liveGaze;
            _userNameProvider = userNameProvider;
            _window = window;

            // The CurrentProfileName setter turns a blank or whitespace-only name into null.
            CurrentProfileName = _userNameProvider.CurrentUserName;

            _userNameProvider.CurrentUserNameChanged += (sender, args) => CurrentProfileName = args.UserName;

            // Both commands drive the same recorder and differ only in the audio flag, so each of
            // them toggles whichever recording is running.
            ToggleRecordingWithSoundCommand = new ToggleRecordingCommand(_dataRecorder) { IsAudioRecordingEnabled = true };
            ToggleRecordingWithoutSoundCommand = new ToggleRecordingCommand(_dataRecorder) { IsAudioRecordingEnabled = false };

            // Dispose detaches these handlers. During shutdown, WindowOnClosing swaps the stopped
            // handler for a one-shot handler.
            _dataRecorder.RecordingStarted += DataRecorderOnRecordingStarted;
            _dataRecorder.RecordingStopped += DataRecorderOnRecordingStopped;
        }

        #endregion

        #region Events

        /// <summary>
        /// OnViewTransitionRequested raises this synchronously; FireShutdownRequest raises it later
        /// through the application dispatcher.
        /// </summary>
        public event EventHandler<ViewTransitionRequestedEventArgs> ViewTransitionRequested;

        /// <summary>
        /// The empty accessors discard every subscription, so no handler attached here is ever
        /// called.
        /// </summary>
        public event EventHandler ShowLicensingWindowRequested
        {
            add { }
            remove { }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This setter notifies on every assignment, even when the value is the same, unlike Top
        /// and Left.
        /// </summary>
        public WindowState WindowState
        {
            get
            {
                return _windowState;
            }
            set
            {
                _windowState = value; 
                NotifyPropertyChanged(() => WindowState);
            }
        }

        /// <summary>
        /// Notifies only when the value actually changes. The comparison is an exact double
        /// equality, so any tiny difference counts as a change.
        /// </summary>
        public double Top
        {
            get
            {
                return _top;
            }
            set
            {
                if (_top != value)
                {
                    _top = value;
                    NotifyPropertyChanged(() => Top);
                }
            }
        }

        public double Left
        {
            get
            {
                return _left;
            }
            set
            {
                if (_left != value)
                {
                    _left = value; 
                    NotifyPropertyChanged(() => Left);
                }
            }
        }

        /// <summary>
        /// Width and Height store the value without raising change notification, so bindings are
        /// not refreshed when code sets them.
        /// </summary>
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width != value)
                {
                    _width = value;
                }
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height != value)
                {
                    _height = value;
                }
            }
        }

        public string CurrentProfileName
        {
            get
            {
                return _currentProfileName;
            }
            set
            {
                // For example, "  " or "" is stored as null, while "Anna" is stored unchanged;
                // either way a change notification is raised.
                _currentProfileName = !string.IsNullOrWhiteSpace(value) ? value : null;
                NotifyPropertyChanged(() => CurrentProfileName);
            }
        }

        /// <summary>
        /// The recording flags are computed from the recorder on each read and have no backing
        /// field. Bindings see new values only when the recorder event handlers notify them.
        /// </summary>
        public bool IsRecordingWithSound
        {
            get
            {
                return _dataRecorder.IsRecording && _dataRecorder.AudioEnabled;
            }
        }

        public bool IsRecordingWithoutSound
        {
            get
            {
                return _dataRecorder.IsRecording && !_dataRecorder.AudioEnabled;
            }
        }

        public bool IsNotRecording
        {
            get
            {
                return !_dataRecorder.IsRecording;
            }
        }

        public ILiveGaze LiveGaze
        {
            get
            {
                return _liveGaze;
            }
        }

        public ICommand ShowSettingsWindowCommand
        {
            get
            {
                // The command raises the ShowSettings transition; whoever subscribes to
                // ViewTransitionRequested opens the window.
                return _showSettingsWindowCommand ?? (_showSettingsWindowCommand = new DelegateCommand(() =>
                                                                                                       {
                                                                                                           OnViewTransitionRequested(ViewTransition.ShowSettings);
                                                                                                       }));
            }
        }

        /// <summary>
        /// Assigned once in the constructor with audio enabled.
        /// </summary>
        public ICommand ToggleRecordingWithSoundCommand { get; private set; }

        public ICommand ToggleRecordingWithSoundByKeyboardCommand
        {
            get
            {
                return _toggleRecordingWithSoundByKeyboardCommand ??
                       (_toggleRecordingWithSoundByKeyboardCommand =
                        new DelegateCommand(() =>
                                            {
                                                // Minimize the recorder window to be able to clearly see the gaze track while recording.
                                                _window.WindowState = WindowState.Minimized;

                                                // Minimizing may take some time, only start record when the window has been minimized.
                                                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MillisecondsToDelayRecording) };
                                                // Each execution creates a new timer, so two presses
                                                // within 500 ms schedule two toggles, which start
                                                // and then stop a recording.
                                                timer.Tick += (s, e) =>
                                                              {
                                                                  // Stopping first makes this a one-shot delay;
                                                                  // without it the toggle would repeat every 500 ms.
                                                                  timer.Stop();

                                                                  ToggleRecordingWithSoundCommand.Execute(null);
                                                              };
                                                timer.Start();
                                            }));
            }
        }

        /// <summary>
        /// Assigned once in the constructor with audio disabled.
        /// </summary>
        public ICommand ToggleRecordingWithoutSoundCommand { get; private set; }

        public ICommand ToggleRecordingWithoutSoundByKeyboardCommand
        {
            get
            {
                return _toggleRecordingWithoutSoundByKeyboardCommand ??
                       (_toggleRecordingWithoutSoundByKeyboardCommand =
                        new DelegateCommand(() =>
                                            {
                                                // Minimize the recorder window to be able to clearly see the gaze track while recording.
                                                _window.WindowState = WindowState.Minimized;

                                                // Minimizing may take some time, only start record when the window has been minimized.
                                                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MillisecondsToDelayRecording) };
                                                // Same one-shot delayed toggle as the sound variant,
                                                // but it uses the recording command without audio.
                                                timer.Tick += (s, e) =>
                                                              {
                                                                  timer.Stop();
                                                                  ToggleRecordingWithoutSoundCommand.Execute(null);
                                                              };
                                                timer.Start();
                                            }));
            }
        }

        /// <summary>
        /// Flips the trace state and then records the new state, so the logged value is the state
        /// after the toggle.
        /// </summary>
        public ICommand ToggleLiveGazeCommand
        {
            get
            {
                return _toggleLiveGazeCommand ?? (_toggleLiveGazeCommand = new DelegateCommand(() =>
                                                                                               {
                                                                                                   _liveGaze.IsTraceEnabled = !_liveGaze.IsTraceEnabled;
                                                                                                   StatisticsProxy.Instance.Record("livegaze.toggle", Tobii.Statistics.Client.Common.Sessions.Level.TobiiUsage, _liveGaze.IsTraceEnabled);
                                                                                               }));
            }
        }

        /// <summary>
        /// The command parameter, such as a key identifier from the view, is logged unchanged as
        /// the value of the key-press statistic.
        /// </summary>
        public ICommand RecordKeyboardShortcutUsed
        {
            get
            {
                return _recordKeyboardShortcutUsed ??
                       (_recordKeyboardShortcutUsed =
                        new DelegateCommand(key => StatisticsProxy.Instance.Record("key.press", Tobii.Statistics.Client.Common.Sessions.Level.GeneralStats, key)));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, even when Show is
        /// called repeatedly.
        /// </summary>
        public void Show()
        {
            _window.Closing -= WindowOnClosing;
            _window.Closing += WindowOnClosing;
            _window.Show();
            // Restores the window, which the keyboard recording commands may have minimized, after
            // making it visible and before activating it.
            _window.WindowState = WindowState.Normal;
            _window.Activate();
        }

        /// <summary>
        /// Detaching means a close request while the window is hidden is no longer turned into a
        /// shutdown.
        /// </summary>
        public void Hide()
        {
            _window.Closing -= WindowOnClosing;
            _window.Hide();
        }

        /// <summary>
        /// The handler is detached first so that this close goes through instead of being cancelled
        /// and turned into a shutdown request.
        /// </summary>
        public void Close()
        {
            _window.Closing -= WindowOnClosing;
            // Need to use dispatcher since this might be triggered by an external window that is not on the GV thread.
            Application.Current.Dispatcher.BeginInvoke((new Action(() => _window.Close())));
        }

        /// <summary>
        /// Only the recorder handlers are detached here.
        /// </summary>
        public void Dispose()
        {
            _dataRecorder.RecordingStopped -= DataRecorderOnRecordingStopped;
            _dataRecorder.RecordingStarted -= DataRecorderOnRecordingStarted;
        }

        #endregion

        #region Window Closing

        /// <summary>
        /// Every user close is cancelled; the application shutdown path takes over from here.
        /// </summary>
        private void WindowOnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true; // Cancel the close, a shutdown is requested instead.

            // if a recording is in progress we should stop it, and then close the application
            if (_dataRecorder.IsRecording)
            {
                // The normal stopped handler is removed so that the stop does not also request the
                // visualization view before the shutdown.
                _dataRecorder.RecordingStopped -= DataRecorderOnRecordingStopped;
                _dataRecorder.RecordingStopped += DataRecorderOnRecordingAbortedBeforeShutdown;
                _dataRecorder.StopRecording();
                return;
            }

            FireShutdownRequest();
        }

        /// <summary>
        /// Detaches itself first, so it runs once for the stop that WindowOnClosing started.
        /// </summary>
        private void DataRecorderOnRecordingAbortedBeforeShutdown(object sender, EventArgs eventArgs)
        {
            _dataRecorder.RecordingStopped -= DataRecorderOnRecordingAbortedBeforeShutdown;

            FireShutdownRequest();
        }

        /// <summary>
        /// Detaching prevents the later real close of the window from being intercepted again.
        /// </summary>
        private void FireShutdownRequest()
        {
            _window.Closing -= WindowOnClosing;
            // Need to use dispatcher since this might be triggered by an external window that is not on the GV thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => OnViewTransitionRequested(ViewTransition.Shutdown)));
        }

        #endregion

        #region Recording

        /// <summary>
        /// Notifies all three derived flags, because a start changes each of them.
        /// </summary>
        private void DataRecorderOnRecordingStarted(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => IsRecordingWithSound);
            NotifyPropertyChanged(() => IsRecordingWithoutSound);
            NotifyPropertyChanged(() => IsNotRecording);
        }

        /// <summary>
        /// After refreshing the flags, each normal stop moves the application to the visualization
        /// view.
        /// </summary>
        private void DataRecorderOnRecordingStopped(object sender, EventArgs args)
        {
            NotifyPropertyChanged(() => IsRecordingWithSound);
            NotifyPropertyChanged(() => IsRecordingWithoutSound);
            NotifyPropertyChanged(() => IsNotRecording);

            OnViewTransitionRequested(ViewTransition.ShowVisualization);
        }

        #endregion

        /// <summary>
        /// Copying the delegate to a local keeps a handler that unsubscribes between the null check
        /// and the call from causing a null reference.
        /// </summary>
        private void OnViewTransitionRequested(ViewTransition viewTransition)
        {
            var eventHandler = ViewTransitionRequested;
            if (eventHandler != null)
            {
                eventHandler(this, new ViewTransitionRequestedEventArgs(viewTransition));
            }
        }
    }
}
