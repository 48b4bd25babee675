/*
 * Backs the recorder window: it exposes commands that start or stop data recording with or without
 * audio, toggle the live gaze trace and record usage statistics, and it raises view transitions.
 * It subscribes to the recorder's start and stop events to refresh three bound status properties
 * and, on a normal stop, to request the visualization view. Show attaches a Closing handler that
 * cancels the close; if recording, it stops the recorder first and requests shutdown only once the
 * stop event arrives. Dispose removes the recorder subscriptions made in the constructor.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Tobii.GazeViewer.BlendViews;
using Blend = Tobii.GazeViewer.BlendViews.Blend;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.Statistics;
using Tobii.GazeViewer.LiveGaze;
using Tobii.GazeViewer.Recorder;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Licensing.UI.ViewModel;


namespace Tobii.GazeViewer.Visualization.ViewModels
{
	public sealed class RecorderWindowViewModel : ViewModelBase, IDisposable, IViewModel
	{
		/// <summary>
		/// Pause between minimizing the window and toggling recording, used by both keyboard
		/// variants.
		/// </summary>
		private const int MillisecondsToDelayRecording = 500;

		private readonly IDataRecorder _dataRecorder;
		private readonly ILiveGaze _liveGaze;
		private readonly Blend.RecorderWindowView _window;

		private ICommand _showSettingsWindowCommand;
		private ICommand _toggleLiveGazeCommand;
		private ICommand _toggleRecordingWithSoundByKeyboardCommand;
		private ICommand _toggleRecordingWithoutSoundByKeyboardCommand;
		private ICommand _recordKeyboardShortcutUsed;

		public event EventHandler<ViewTransitionRequestedEventArgs> ViewTransitionRequested;

		public event EventHandler ShowLicensingWindowRequested
		{
			add { }
			remove { }
		}

		#region Constructor

		public RecorderWindowViewModel(IDataRecorder dataRecorder, ILiveGaze liveGaze, Blend.RecorderWindowView window)
		{
			_dataRecorder = dataRecorder;
			_liveGaze = liveGaze;
			_window = window;
			// The window binds to this instance, so the commands and status properties below are
			// its binding targets.
			_window.DataContext = this;
			// Both commands wrap the same recorder and differ only in the audio flag.
			ToggleRecordingWithSoundCommand = new ToggleRecordingCommand(_dataRecorder) { IsAudioRecordingEnabled = true };
			ToggleRecordingWithoutSoundCommand = new ToggleRecordingCommand(_dataRecorder) { IsAudioRecordingEnabled = false };

			_dataRecorder.RecordingStarted += DataRecorderOnRecordingStarted;
			_dataRecorder.RecordingStopped += DataRecorderOnRecordingStopped;
		}

		#endregion

		#region RecordingStatus properties

		/// <summary>
		/// These three are read from the recorder on each access and split on IsRecording and
		/// AudioEnabled, so exactly one is true at a time.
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

		#endregion

		public ILiveGaze LiveGaze
		{
			get { return _liveGaze; }
		}

		#region SettingsCommand

		public ICommand ShowSettingsWindowCommand
		{
			get { return _showSettingsWindowCommand ?? (_showSettingsWindowCommand = new DelegateCommand(() => OnViewTransitionRequested(ViewTransition.ShowSettings))); }
		}

		#endregion

		#region ToggleRecordingWithSoundCommand

		public ICommand ToggleRecordingWithSoundCommand { get; private set; }

		/// <summary>
		/// Created on first read and then cached, like the other DelegateCommand properties.
		/// </summary>
		public ICommand ToggleRecordingWithSoundByKeyboardCommand
		{
			get
			{
				return _toggleRecordingWithSoundByKeyboardCommand ??
						(_toggleRecordingWithSoundByKeyboardCommand = new DelegateCommand(() =>
						{
							_window.WindowState = WindowState.Minimized;
							// Wait until the window has been minimized and the focus is no longer in gaze viewer. Otherwise the recording controller might get the keystroke that will then cause an immediate toggle (the event from the delay of 500 ms)
							Thread.Sleep(MillisecondsToDelayRecording);
							ToggleRecordingWithSoundCommand.Execute(null);
						}));
			}
		}

		#endregion

		#region ToggleRecordingWithoutSoundCommand

		public ICommand ToggleRecordingWithoutSoundCommand { get; private set; }

		public ICommand ToggleRecordingWithoutSoundByKeyboardCommand
		{
			get
			{
				return _toggleRecordingWithoutSoundByKeyboardCommand ??
						(_toggleRecordingWithoutSoundByKeyboardCommand = new DelegateCommand(() =>
						{
							// Same minimize, wait, toggle order as the with-sound variant.
							_window.WindowState = WindowState.Minimized;
							Thread.Sleep(MillisecondsToDelayRecording);
							ToggleRecordingWithoutSoundCommand.Execute(null);
						}));
			}
		}

		#endregion

		public ICommand ToggleLiveGazeCommand
		{
			get
			{
				return _toggleLiveGazeCommand ?? (_toggleLiveGazeCommand = new DelegateCommand(() =>
				{
					// The statistic records the trace state after the flip.
					_liveGaze.IsTraceEnabled = !_liveGaze.IsTraceEnabled;

					StatisticsProxy.Instance.Record("livegaze.toggle", Level.TobiiUsage, _liveGaze.IsTraceEnabled);
				}));
			}
		}

		public ICommand RecordKeyboardShortcutUsed
		{
			get
			{
				// The command parameter (the key) is passed through unchanged as the statistic
				// value.
				return _recordKeyboardShortcutUsed ?? (_recordKeyboardShortcutUsed = new DelegateCommand(key => StatisticsProxy.Instance.Record("key.press", Level.GeneralStats, key)));
			}
		}


		#region IViewModel implementation

		public void Show()
		{
			// Removing before adding keeps repeated Show calls from attaching the handler twice,
			// which would run the stop and shutdown logic twice per close attempt.
			_window.Closing -= WindowOnClosing;
			_window.Closing += WindowOnClosing;
			_window.Show();
			_window.WindowState = WindowState.Normal;
			_window.Activate();
		}

		public void Hide()
		{
			// With the handler detached, a close while hidden is not cancelled.
			_window.Closing -= WindowOnClosing;
			_window.Hide();
		}

		public void Close()
		{
            // The handler is removed first so the queued Close is not cancelled by
            // WindowOnClosing.
            _window.Closing -= WindowOnClosing;
			Application.Current.Dispatcher.BeginInvoke((Action)_window.Close);
		}

		#endregion

		public void Dispose()
		{
			_dataRecorder.RecordingStopped -= DataRecorderOnRecordingStopped;
			_dataRecorder.RecordingStarted -= DataRecorderOnRecordingStarted;
		}

		#region Private methods

		private void WindowOnClosing(object sender, CancelEventArgs e)
		{
			// The close is always cancelled here; shutdown goes through the
			// ViewTransition.Shutdown request instead.
			e.Cancel = true;

			if (_dataRecorder.IsRecording)
			{
				// Swapping handlers keeps this stop from also requesting the visualization view;
				// the one-shot handler requests shutdown once the recorder reports it has stopped.
				_dataRecorder.RecordingStopped -= DataRecorderOnRecordingStopped;
				_dataRecorder.RecordingStopped += DataRecorderOnRecordingAbortedBeforeShutdown;

				_dataRecorder.StopRecording();
			}
			else
			{
				FireShutdownRequest();
			}
		}

		private void DataRecorderOnRecordingAbortedBeforeShutdown(object sender, EventArgs eventArgs)
		{
			// Removing itself makes this handler run only once.
			_dataRecorder.RecordingStopped -= DataRecorderOnRecordingAbortedBeforeShutdown;
			FireShutdownRequest();
		}

		private void FireShutdownRequest()
		{
            // Detached so a close caused by the shutdown is not cancelled again.
            _window.Closing -= WindowOnClosing;
			// Posting to the dispatcher runs the transition later on the UI thread, outside the
			// Closing or recorder event callback.
			Application.Current.Dispatcher.BeginInvoke((Action)(() =>
			{
				OnViewTransitionRequested(ViewTransition.Shutdown);
			}));
		}

		private void DataRecorderOnRecordingStarted(object sender, EventArgs args)
		{
			NotifyPropertyChanged(() => IsRecordingWithSound);
			NotifyPropertyChanged(() => IsRecordingWithoutSound);
			NotifyPropertyChanged(() => IsNotRecording);
		}

		private void DataRecorderOnRecordingStopped(object sender, EventArgs args)
		{
			NotifyPropertyChanged(() => IsRecordingWithSound);
			NotifyPropertyChanged(() => IsRecordingWithoutSound);
			NotifyPropertyChanged(() => IsNotRecording);
			
			// Every normal stop sends the application to the visualization view.
			OnViewTransitionRequested(ViewTransition.ShowVisualization);
		}

		private void OnViewTransitionRequested(ViewTransition viewTransition)
		{
			var eventHandler = ViewTransitionRequested;
			if (eventHandler != null) 
				eventHandler(this, new ViewTransitionRequestedEventArgs(viewTransition));
		}

		#endregion
	}
}
