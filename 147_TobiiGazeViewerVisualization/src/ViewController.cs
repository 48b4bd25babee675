/*
 * Decides which application window is visible by sending view transition requests from the
 * recorder, visualization, tip and settings view models through one switch on the UI dispatcher.
 * The constructor stores the view models, creates the tip view model itself and subscribes to
 * their events. Dispose removes the same subscriptions. A separate live-gaze window is created on
 * first use, sized to the display area, and shown or hidden when the live-gaze view model raises
 * its trace events. A shutdown transition closes the four view models, raises
 * ShutdownApplicationRequested and makes every later transition a no-op.
 */
using System;
using System.Collections.Generic;
using Tobii.GazeViewer.BlendViews.Blend;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.Settings;
using Tobii.GazeViewer.LiveGaze.ViewModels;
using Tobii.GazeViewer.Visualization.ViewModels;
using ZalreRia.SharedComponents.Extensions;

namespace Tobii.GazeViewer.Visualization
{
    public class ViewController : IDisposable
    {
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        private readonly IDisplayAreaProvider _displayAreaProvider;
        private readonly LiveGazeViewModel _liveGazeViewModel;
        private readonly IViewModel _visualizationViewModel;
        private readonly IViewModel _tipWindowViewModel;
        private readonly IViewModel _settingsViewModel;
        private readonly IViewModel _recorderWindowViewModel;

        /// <summary>
        /// These are the view models Shutdown closes. The live-gaze view model is not in this
        /// array, so shutdown does not close it.
        /// </summary>
        private readonly IViewModel[] _viewModels;

        /// <summary>
        /// Backing field for LiveGazeView. While it is null, the next access to the property builds
        /// a new window.
        /// </summary>
        private LiveGazeView _liveGazeView;
        /// <summary>
        /// Set only by Shutdown and never cleared, so once set, UpdateViews ignores every later
        /// transition.
        /// </summary>
        private bool _shuttingDown;
        private bool _disposed;

        public ViewController(
            System.Windows.Threading.Dispatcher dispatcher,
            IViewModel recorderViewModel,
            IViewModel visualizationViewModel,
            IViewModel settingsViewModel,
            LiveGazeViewModel liveGazeViewModel,
            SourceContext selectedSourceContext,
            IDisplayAreaProvider displayAreaProvider)
        {
            _dispatcher = dispatcher;
            _recorderWindowViewModel = recorderViewModel;
            _visualizationViewModel = visualizationViewModel;
            _liveGazeViewModel = liveGazeViewModel;
            _displayAreaProvider = displayAreaProvider;

            // The tip view model is the only one built here, and its window is created as soon as
            // the controller is constructed.
            _tipWindowViewModel = new TipWindowViewModel(new TipWindow(), selectedSourceContext);
            _settingsViewModel = settingsViewModel;

            _viewModels = new[]
            {
                _recorderWindowViewModel,
                _visualizationViewModel,
                _tipWindowViewModel,
                _settingsViewModel
            };


            // Subscribing in the constructor means transitions can arrive before ShowWindow is
            // called.
            HookUpEvents();
        }

        public event EventHandler<EventArgs> ShutdownApplicationRequested;
        public event EventHandler ShowLicensingWindowRequested;
       
        public Window CurrentWindow { get; private set; }

        private LiveGazeView LiveGazeView
        {
            get
            {
                // The window takes the provider's Diu position and size at the moment it is built.
                // Later changes to the provider have no effect until the field is reset.
                return _liveGazeView ?? (_liveGazeView = new LiveGazeView
                {
                    DataContext = _liveGazeViewModel,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.Manual,
                    Left = _displayAreaProvider.DiuLeft,
                    Top = _displayAreaProvider.DiuTop,
                    Width = _displayAreaProvider.DiuWidth,
                    Height = _displayAreaProvider.DiuHeight
                });
            }
            set
            {
                _liveGazeView = value;
            }
        }

        public void RefreshLiveGazeViewWindow()
        {
            // Invoke blocks the calling thread until the lambda has run on the UI thread.
            _dispatcher.Invoke(() =>
            {
                // Reading IsVisible goes through the getter, so if no window exists yet, one is
                // built here and then closed without ever being shown.
                var isOpen = LiveGazeView.IsVisible;

                LiveGazeView.Close();
                // Clearing the field makes the next access build a new window from the current
                // display area values, because a closed WPF window cannot be shown again.
                LiveGazeView = null;

                if (isOpen)
                {
                    // This access goes through the getter, so the replacement window is created
                    // here and only when the old one was visible.
                    LiveGazeView.Show();
                }
            });
        }

        public void ShowWindow()
        {
            // If the setting is true, startup opens the tip screen; otherwise it opens the
            // recorder.
            UpdateViews(SettingsStore.Instance.GetValueOrDefault(GazeViewerSettings.ShowTipScreenOnStartup)
                ? ViewTransition.ShowTip
                : ViewTransition.ShowRecorder);
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls return early because of _disposed. Events are unhooked only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                UnhookEvents();
            }

            _disposed = true;
        }

        #endregion

        private void HookUpEvents()
        {
            _tipWindowViewModel.ViewTransitionRequested += ViewModelOnViewTransitionRequested;
            _settingsViewModel.ViewTransitionRequested += ViewModelOnViewTransitionRequested;
            _liveGazeViewModel.TraceEnabled += LiveGazeViewModelOnTraceEnabled;
            _liveGazeViewModel.TraceDisabled += LiveGazeViewModelOnTraceDisabled;
            _recorderWindowViewModel.ViewTransitionRequested += ViewModelOnViewTransitionRequested;
            _visualizationViewModel.ViewTransitionRequested += ViewModelOnViewTransitionRequested;
            _settingsViewModel.ShowLicensingWindowRequested += OnShowLicensingWindowRequested;
        }

        private void UnhookEvents()
        {
            _visualizationViewModel.ViewTransitionRequested -= ViewModelOnViewTransitionRequested;
            _recorderWindowViewModel.ViewTransitionRequested -= ViewModelOnViewTransitionRequested;
            _liveGazeViewModel.TraceDisabled -= LiveGazeViewModelOnTraceDisabled;
            _liveGazeViewModel.TraceEnabled -= LiveGazeViewModelOnTraceEnabled;
            _settingsViewModel.ViewTransitionRequested -= ViewModelOnViewTransitionRequested;
            _tipWindowViewModel.ViewTransitionRequested -= ViewModelOnViewTransitionRequested;
            _settingsViewModel.ShowLicensingWindowRequested -= OnShowLicensingWindowRequested;
        }

        private void Shutdown()
        {
            // The flag is set before the view models close, so any transition raised while they
            // close is dropped by UpdateViews.
            _shuttingDown = true;

            foreach (var vm in _viewModels)
            {
                vm.Close();
            }

            OnShutdownApplicationRequested();
        }

        private void ViewModelOnViewTransitionRequested(object sender, ViewTransitionRequestedEventArgs e)
        {
            UpdateViews(e.ViewTransition);
        }

        private void UpdateViews(ViewTransition viewTransition)
        {
            if (_shuttingDown)
            {
                return;
            }

            // A call from another thread is queued on the UI thread with BeginInvoke and returns
            // at once. The queued call checks _shuttingDown again when it runs.
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        UpdateViews(viewTransition);
                    }));
                return;
            }

            switch (viewTransition)
            {
                // Tip and settings are shown without hiding any other window, so CurrentWindow
                // names the last window shown even if others stay open.
                case ViewTransition.ShowTip:
                    _tipWindowViewModel.Show();
                    CurrentWindow = Window.Tip;
                    break;

                case ViewTransition.ShowRecorder:
                    // The tip and visualization windows are both hidden, while settings is left as
                    // it is.
                    _tipWindowViewModel.Hide();
                    _visualizationViewModel.Hide();
                    _recorderWindowViewModel.Show();
                    CurrentWindow = Window.Recorder;
                    break;

                case ViewTransition.ShowVisualization:
                    // Only the recorder is hidden here. An open tip or settings window stays open.
                    _recorderWindowViewModel.Hide();
                    _visualizationViewModel.Show();
                    CurrentWindow = Window.Visualization;
                    break;

                case ViewTransition.ShowSettings:
                    _settingsViewModel.Show();
                    CurrentWindow = Window.Settings;
                    break;

                case ViewTransition.Shutdown:
                    Shutdown();
                    break;

                // Forced and normal shutdown take the same path.
                case ViewTransition.ShutdownForced:
                    Shutdown();
                    break;
            }
        }

        private void OnShowLicensingWindowRequested(object sender, EventArgs eventArgs)
        {
            ShowLicensingWindowRequested.Raise(this);
        }

        private void LiveGazeViewModelOnTraceEnabled(object sender, EventArgs eventArgs)
        {
            // The window is touched directly, without going through the dispatcher, so the trace
            // events must be raised on the UI thread.
            LiveGazeView.Show();
        }

        private void LiveGazeViewModelOnTraceDisabled(object sender, EventArgs args)
        {
            LiveGazeView.Hide();
        }

        private void OnShutdownApplicationRequested()
        {
            ShutdownApplicationRequested.Raise(this, EventArgs.Empty);
        }
    }
}
