/*
 * Backs the installation progress page by subscribing in its constructor to every installation
 * runner event it uses and turning them into bindable status text, a progress value and dialogs.
 * Progress events are moved onto the UI thread before CurrentProgress changes. The other handlers
 * set properties or call the dialog service on whatever thread raises them, and DialogService does
 * its own marshalling. When the runner reports completion, the page shows "Done" and raises
 * MoveNext, which BootstrapperApp uses to leave the page.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ZalreRia.EyeAssist.Bootstrapper.Installation;
using ZalreRia.EyeAssist.Bootstrapper.Services;

namespace ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels.GuideViewModels
{
    public class InstallationViewModel : PageViewModel
    {
        private readonly IInstallationRunner _installationRunner;
        private readonly IDialogService _dialogService;

        private double _currentProgress;
        private string _currentInstallInfo;

        public InstallationViewModel(IInstallationRunner installationRunner, IDialogService dialogService)
        {
            _installationRunner = installationRunner;
            _dialogService = dialogService;

            _installationRunner.InstallStarted += OnInstallStarted;
            _installationRunner.InstallProcessStarted += OnInstallProcessStarted;
            _installationRunner.ProgressChanged += OnProgressChanged;
            _installationRunner.InstallCancelled += OnInstallCancelled;
            _installationRunner.InstallCompleted += OnInstallCompleted;
            _installationRunner.InstallerFileNotFound += OnInstallerFileNotFound;
            _installationRunner.InstallationIncomplete += OnInstallationIncomplete;
            _installationRunner.WindowsInstallerServiceBusy += OnWindowsInstallerServiceBusy;
            _installationRunner.CancelInstallationWindowsInstallerServiceBusyTimeout += OnWindowsInstallerServiceBusyTimeout;
            _installationRunner.WaitingForProcessToExit += OnWaitingForProcessToExit;
            // Closing goes through BootstrapperApp's Closing handler, which may ask for
            // confirmation and cancels the running installation if the close goes ahead.
            CloseCommand = new DelegateCommand(() => Application.Current.MainWindow.Close());
        }

        public ICommand CloseCommand { get; set; }

        public string CurrentInstallInfo
        {
          get
          {
            return _currentInstallInfo;
          }
          private set
          {
            _currentInstallInfo = value;
            NotifyPropertyChanged("CurrentInstallInfo");
          }
        }

      public double CurrentProgress
      {
        get
        {
          return _currentProgress;
        }
        private set
        {
          _currentProgress = value;
          NotifyPropertyChanged("CurrentProgress");
        }
      }

        private void OnProgressChanged(object sender, ProgressEventArgs e)
        {
            // After the application has shut down there is no dispatcher to marshal to, so the
            // update is dropped.
            if (Application.Current == null)
            {
                return;
            }

            // Called off the UI thread, this re-invokes itself on the dispatcher and returns.
            if (!Application.Current.CheckAccess())
            {
                // Invoke is synchronous, so the raising thread waits until the UI thread has run
                // the handler again.
                Application.Current.Dispatcher.Invoke(() => OnProgressChanged(sender, e));
                return;
            }

            // Reads the runner's own CurrentProgress rather than anything carried in the event
            // args.
            CurrentProgress = _installationRunner.CurrentProgress;
        }

        private void OnInstallCancelled(object sender, InstallEventArgs e)
        {
        }

        private void OnInstallStarted(object sender, InstallEventArgs e)
        {
        }

        /// <summary>
        /// Sets the final status and advances the wizard; unlike progress updates, no thread check
        /// is made here.
        /// </summary>
        private void OnInstallCompleted(object sender, InstallEventArgs e)
        {
            CurrentInstallInfo = "Done";
            RaiseMoveNext();
        }

        private void OnInstallerFileNotFound(object sender, InstallerFileNotFoundEventArgs e)
        {
            // Only reports the missing file by its display name; whether installation continues is
            // up to the runner.
            _dialogService.ShowErrorMessage("Can't install file", string.Format("File ({0}) is missing.", e.FileElement.DisplayName));
        }

        private void OnInstallationIncomplete(object sender, EventArgs e)
        {
            _dialogService.ShowErrorMessage("Installation incomplete", "Not all required files could be installed.");
        }

        private void OnWindowsInstallerServiceBusy(object sender, EventArgs e)
        {
            // Only the status text changes; the waiting itself is done by the runner.
            CurrentInstallInfo = "Windows Installer is busy, waiting for other installers to finish...";
        }

        private void OnWindowsInstallerServiceBusyTimeout(object sender, EventArgs e)
        {
            // In silent mode BootstrapperApp also shuts down on this same event.
            _dialogService.ShowWarningMessage("Installation aborted", "Windows Installer was not made available during the expected time span, the installer will exit.");
        }

        private void OnWaitingForProcessToExit(object sender, WaitingForProcessToExitEventArgs e)
        {
            // Both {0} placeholders are filled with the same display name.
            _dialogService.ShowWarningMessage("Installing", string.Format("One or more processes related to {0} is running, please close {0} and all related programs and then continue by clicking below.", e.FileElement.DisplayName));
        }

        private void OnInstallProcessStarted(object sender, InstallProcessStartedEventArgs e)
        {
            // Shows the display name of the file whose installer process has just started.
            CurrentInstallInfo = e.FileElement.DisplayName;
        }
    }
}
