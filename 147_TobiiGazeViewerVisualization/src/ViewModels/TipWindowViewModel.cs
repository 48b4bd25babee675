/*
 * Controls the startup tip window. Its show-on-startup flag comes from the settings store, except
 * on the first run, when the tip window is forced on and the first-run marker is saved. Show
 * either displays the window or, when the flag is off, requests the recorder view at once. Closing
 * the window also requests the recorder view. Hide and Close persist the show-on-startup choice,
 * and the statistics-gathering choice is persisted each time it is set. The view model sets itself
 * as the window's DataContext and title.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Tobii.GazeViewer.BlendViews.Blend;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.Settings;
using Tobii.Licensing.UI.ViewModel;


namespace Tobii.GazeViewer.Visualization.ViewModels
{
    public sealed class TipWindowViewModel : ViewModelBase, IViewModel
    {
        private readonly System.Windows.Window _tipWindow;
        private bool _gatherStatistics;

        public TipWindowViewModel(System.Windows.Window tipWindow, SourceContext selectedSourceContext)
        {
			_tipWindow = tipWindow;
			_tipWindow.DataContext = this;
			_tipWindow.Title = WindowTitles.TipsWindowTitle;

		    var settingsStore = SettingsStore.Instance;
		    ShowTipWindowOnStartup = settingsStore.GetValueOrDefault(GazeViewerSettings.ShowTipScreenOnStartup);

            // Until the marker is stored, the tip screen is forced on, and both values are saved
            // right away. Later launches then follow the user's stored choice.
            if (!settingsStore.GetValueOrDefault(GazeViewerSettings.StatisticsSettingWasShownOnStartup))
		    {
		        // The first time the tip screen is displayed from a new installation, show it.
                ShowTipWindowOnStartup = true;
                settingsStore.StoreValue(GazeViewerSettings.ShowTipScreenOnStartup, ShowTipWindowOnStartup);
		        settingsStore.StoreValue(GazeViewerSettings.StatisticsSettingWasShownOnStartup, true);
                SettingsStorageHandler.WriteSettingsToFile(settingsStore);
            }

			// Closing the tip only requests the recorder view; a subscriber performs the actual
			// transition.
			CloseTipCommand = new DelegateCommand(() => OnViewTransitionRequested(ViewTransition.ShowRecorder));
            ShowStatisticsInfoCommand = new DelegateCommand(() => 
            {  
                // The auto-property has no notification of its own, so the notification is raised
                // here after the flip.
                IsStatisticsInfoShown = !IsStatisticsInfoShown;
                NotifyPropertyChanged(() => IsStatisticsInfoShown);
            });

		    SourceContext = selectedSourceContext;
		    // The setter writes this value back to the store and file, so constructing this view
		    // model always saves the settings file at least once.
		    GatherStatistics = SettingsStore.Instance.GetValueOrDefault(GazeViewerSettings.GatherStatistics);
            IsStatisticsInfoShown = true;
        }

        public event EventHandler<ViewTransitionRequestedEventArgs> ViewTransitionRequested;

        /// <summary>
        /// The empty accessors discard subscriptions, so handlers attached here are never called.
        /// </summary>
        public event EventHandler ShowLicensingWindowRequested
        {
            add { }
            remove { }
        }

        public bool IsStatisticsInfoShown { get; set; }

        /// <summary>
        /// Has no change notification and is persisted only by Hide and Close, not each time it is
        /// set.
        /// </summary>
        public bool ShowTipWindowOnStartup { get; set; }

		public ICommand CloseTipCommand { get; set; }

        public ICommand ShowStatisticsInfoCommand { get; set; }

        public SourceContext SourceContext { get; private set; }

        public bool GatherStatistics
        {
            get
            {
                return _gatherStatistics;
            }
            set
            {
                _gatherStatistics = value;
                SaveGatherStatistics();
                NotifyPropertyChanged(() => GatherStatistics);
            }
        }

        public void Show()
        {
            // When the window is not shown, the recorder view is requested directly, so callers
            // get the same transition either way.
            if (ShowTipWindowOnStartup)
            {
                _tipWindow.Closing -= TipWindowClosing;
                _tipWindow.Closing += TipWindowClosing;
                _tipWindow.Show();
            }
            else
            {
                OnViewTransitionRequested(ViewTransition.ShowRecorder);
            }
        }

        public void Hide()
        {
            // The choice is saved before the window is hidden, so an edit made in the window is
            // not lost.
            SaveShowTipOnStartup();
            _tipWindow.Closing -= TipWindowClosing;
            _tipWindow.Hide();
        }

        public void Close()
        {
            SaveShowTipOnStartup();
            // Detached so this close really closes the window instead of being cancelled.
            _tipWindow.Closing -= TipWindowClosing;
            // Need to use dispatcher since this might be triggered by an external window that is not on the GV thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => _tipWindow.Close()));
        }

        private void SaveShowTipOnStartup()
        {
            var settingsStore = SettingsStore.Instance;
            settingsStore.StoreValue(GazeViewerSettings.ShowTipScreenOnStartup, ShowTipWindowOnStartup);
            SettingsStorageHandler.WriteSettingsToFile(settingsStore);
        }

        private void SaveGatherStatistics()
        {
            var settingsStore = SettingsStore.Instance;
            settingsStore.StoreValue(GazeViewerSettings.GatherStatistics, GatherStatistics);
            SettingsStorageHandler.WriteSettingsToFile(settingsStore);
        }

        private void TipWindowClosing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the window alive; the recorder view is requested instead, just as
            // with the close command.
            e.Cancel = true;
            OnViewTransitionRequested(ViewTransition.ShowRecorder);
        }

        /// <summary>
        /// The local copy keeps a concurrent unsubscribe from causing a null reference between the
        /// check and the call.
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
