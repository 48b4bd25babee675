/*
 * Backs the settings window and sets itself as that window's DataContext. Commands request the
 * licensing window, launch the external eye-tracker settings application, open the help page, hide
 * the window and toggle the statistics info panel. The statistics-gathering choice is written to
 * the shared settings store and saved to file each time it is set. The selected source context is
 * handed to the eye-tracker settings launcher, whose availability flag is refreshed when the
 * context is set and on each Show. A user close is cancelled and turned into Hide, so the same
 * window instance is reused.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.Settings;
using Tobii.GazeViewer.Visualization.Settings;
using Tobii.Licensing.Utilities;
using System.Globalization;
using Tobii.Licensing.UI.ViewModel;


namespace Tobii.GazeViewer.Visualization.ViewModels
{
    public class SettingsWindowViewModel : ViewModelBase, IViewModel
    {
        /// <summary>
        /// ShowHelp opens this page through the shell, which normally uses the default browser.
        /// </summary>
        private const string UserHelpWebPage = "https://www.support.example/support-training/gaze-viewer/";
        private readonly System.Windows.Window _settingsWindow;
        private bool _gatherStatistics;
        private SourceContext _sourceContext;
        private bool _isChangeLicenseEnabled;

        public SettingsWindowViewModel(System.Windows.Window settingsWindow, SourceContext selectedSourceContext)
        {
            _settingsWindow = settingsWindow;
            _settingsWindow.DataContext = this;

            // The license command only raises ShowLicensingWindowRequested; a subscriber must
            // handle showing the licensing window.
            ChangeLicenseCommand = new DelegateCommand(() => ShowLicensingWindowRequested.Raise(this));
            EyeTrackerCommand = new DelegateCommand(OpenEyeTrackerSettings);
            CloseSettingsCommand = new DelegateCommand(Hide);
            ShowHelpCommand = new DelegateCommand(ShowHelp);
            // The auto-property does not notify by itself, so the command raises the notification
            // after flipping the value.
            ShowStatisticsInfoCommand = new DelegateCommand(() =>
                                                       {
                                                           IsStatisticsInfoShown = !IsStatisticsInfoShown;
                                                           NotifyPropertyChanged(() => IsStatisticsInfoShown);
                                                       });
            // The setter also passes the context to the launcher and refreshes the availability
            // flag.
            SourceContext = selectedSourceContext;
            // Going through the setter writes the value just read back to the store and saves the
            // settings file during construction.
            GatherStatistics = SettingsStore.Instance.GetValueOrDefault(GazeViewerSettings.GatherStatistics);
            IsStatisticsInfoShown = true;
            IsChangeLicenseEnabled = true;
        }

        public event EventHandler<ViewTransitionRequestedEventArgs> ViewTransitionRequested;
        public event EventHandler ShowLicensingWindowRequested;

        public static string VersionNumberText
        {
            get { return string.Format(CultureInfo.CurrentCulture, "v.{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()); }
        }

        public static string CurrentYear
        {
            // Computed from the local clock on each read.
            get { return string.Format(CultureInfo.CurrentCulture, "{0}", DateTime.Now.Year); }
        }

        /// <summary>
        /// Although static, this property is refreshed through this instance's property-changed
        /// notification in the SourceContext setter and in Show.
        /// </summary>
        public static bool IsEyeTrackerApplicationAvailable
        {
            get { return EyeTrackerSettingsLauncher.IsSettingsApplicationAvailable; }
        }

        public bool IsStatisticsInfoShown { get; set; }

        public ICommand CloseSettingsCommand { get; set; }

        public ICommand ChangeLicenseCommand { get; set; }

        public ICommand EyeTrackerCommand { get; set; }

        public ICommand ShowHelpCommand { get; set; }

        public ICommand ShowStatisticsInfoCommand { get; set; }

        public SourceContext SourceContext
        {
            get { return _sourceContext; }
            private set
            {
                _sourceContext = value;
                // The field is assigned first because the launcher is given the value read back
                // through the getter.
                EyeTrackerSettingsLauncher.SourceContext = SourceContext;
                NotifyPropertyChanged(() => IsEyeTrackerApplicationAvailable);
            }
        }

        public bool GatherStatistics
        {
            get
            {
                return _gatherStatistics;
            }
            set
            {
                // The field is set before saving because SaveGatherStatistics reads the property.
                _gatherStatistics = value;
                SaveGatherStatistics();
                NotifyPropertyChanged(() => GatherStatistics);
            }
        }

        public bool IsChangeLicenseEnabled
        {
            get { return _isChangeLicenseEnabled; }
            set
            {
                _isChangeLicenseEnabled = value;
                NotifyPropertyChanged(() => IsChangeLicenseEnabled);
            }
        }

        public void Show()
        {
            // Re-queried on each Show so that the binding reflects the launcher's current
            // availability.
            NotifyPropertyChanged(() => IsEyeTrackerApplicationAvailable);
            // Removing before adding keeps a single subscription across repeated Show calls.
            _settingsWindow.Closing -= SettingsWindowOnClosing;
            _settingsWindow.Closing += SettingsWindowOnClosing;
            _settingsWindow.Show();
            _settingsWindow.Activate();
        }

        public void Hide()
        {
            // Detaching lets a later close while hidden go through.
            _settingsWindow.Closing -= SettingsWindowOnClosing;
            _settingsWindow.Hide();
        }

        public void Close()
        {
            // Detached first so this close really closes the window instead of only hiding it.
            _settingsWindow.Closing -= SettingsWindowOnClosing;
            // Need to use dispatcher since this might be triggered by an external window that is not on the GV thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => _settingsWindow.Close()));
        }

        private static void ShowHelp()
        {
            Process.Start(UserHelpWebPage);
        }

        private void SaveGatherStatistics()
        {
            var settingsStore = SettingsStore.Instance;
            settingsStore.StoreValue(GazeViewerSettings.GatherStatistics, GatherStatistics);
            // The whole settings store is written to file, not just this one value.
            SettingsStorageHandler.WriteSettingsToFile(settingsStore);
        }

        private void SettingsWindowOnClosing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the window alive for the next Show.
            e.Cancel = true;
            Hide();
        }

        private void OnViewTransitionRequested(ViewTransition viewTransition)
        {
            var eventHandler = ViewTransitionRequested;
            if (eventHandler != null)
            {
                eventHandler(this, new ViewTransitionRequestedEventArgs(viewTransition));
            }
        }

        private void OpenEyeTrackerSettings()
        {
            EyeTrackerSettingsLauncher.LaunchEyeTrackerSettings();
        }
    }
}
