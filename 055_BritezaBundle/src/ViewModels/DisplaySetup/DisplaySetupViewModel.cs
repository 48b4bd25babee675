/*
 * Drives the display setup step. The command launches an external setup program. On entering the
 * view, a timer starts polling two registry flags every 200 ms and mirrors them into
 * IsEyeTrackerConnected and IsNextEnabled, so Next becomes available once the setup has recorded
 * its result. Leaving the view or disposing the view model stops and releases the timer.
 */
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Windows.Input;
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.DisplaySetup
{
    public class DisplaySetupViewModel : StateViewModelBase
    {
        private const int CheckDisplaySetupDoneIntervalInMs = 200;
        private const string DisplaySetupDoneRegistryValueName = "DisplaySetupConfigured";
        private const string ZalreRiaEyeTrackingRegistryKey = @"Software\Tobii\EyeAssist";
        private readonly ILogger _logger;
        private bool _isEyeTrackerConnected;
        private bool _isNextEnabled;
        /// <summary>
        /// Set only between OnEntered and OnExited or disposal; null otherwise.
        /// </summary>
        private Timer _checkDisplaySetupDoneTimer;

        public DisplaySetupViewModel(ILogger logger)
        {
            _logger = logger;
            GoBackCommand = new Command(GoBack);
            SetupDisplayCommand = new Command(SetupDisplay);
        }

        public ICommand SetupDisplayCommand { get; }

        public bool IsNextEnabled
        {
            get => _isNextEnabled;
            private set
            {
                // This setter, like the one below, notifies on every assignment, so each poll
                // updates bindings even when the value is unchanged.
                _isNextEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool IsEyeTrackerConnected
        {
            get => _isEyeTrackerConnected;
            private set
            {
                _isEyeTrackerConnected = value;
                RaisePropertyChanged();
            }
        }

        public override void OnEntered()
        {
            base.OnEntered();

            // A new timer is created on each entry and OnExited disposes it, so entries and exits
            // are expected to alternate.
            _checkDisplaySetupDoneTimer =
                new Timer(CheckDisplaySetupDoneIntervalInMs);
            _checkDisplaySetupDoneTimer.Elapsed += OnCheckDisplaySetupDone;
            _checkDisplaySetupDoneTimer.Start();
        }

        public override void OnExited()
        {
            base.OnExited();
            DisposeOfTimer();
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            // Only the explicit Dispose path touches the timer; the finalizer path leaves managed
            // objects alone.
            if (disposeManaged)
            {
                DisposeOfTimer();
            }
        }

        private void GoBack(object parameter)
        {
            TransitionToCommand.Execute("PeripheralGuideStartView");
        }

        private void SetupDisplay(object parameter)
        {
            _logger.Information("Starting display setup");

            try
            {
                var exePath = Path.Combine(Config.Paths.EyeAssistFolderPath,
                    Constants.SmorgasbordExecutableName);
                // This only launches the program; its outcome is observed through the polling
                // timer, not through the process.
                Process.Start(exePath, "--startdisplaysetup");
            }
            catch (System.Exception e)
            {
                _logger.Error("Failed to launch display setup!", e);
                TransitionToCommand.Execute("ErrorView");
            }
        }

        private void OnCheckDisplaySetupDone(object sender, ElapsedEventArgs args)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so these change
            // notifications are raised off the UI thread.
            IsEyeTrackerConnected = RegistryKeys.IsEyeTrackerConnected;
            IsNextEnabled = RegistryKeys.IsDisplaySetupConfigured;
        }

        private void DisposeOfTimer()
        {
            if (_checkDisplaySetupDoneTimer == null)
            {
                return;
            }

            // The handler is unhooked before disposal, and the field is cleared so that a second
            // call returns early.
            _checkDisplaySetupDoneTimer.Elapsed -= OnCheckDisplaySetupDone;
            _checkDisplaySetupDoneTimer.Stop();
            _checkDisplaySetupDoneTimer.Dispose();
            _checkDisplaySetupDoneTimer = null;
        }
    }
}
