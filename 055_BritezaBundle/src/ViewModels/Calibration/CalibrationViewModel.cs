/*
 * Drives the calibration step. The command launches an external calibration program and, after a
 * fixed 5 second delay, requests a forward transition. The button is disabled while this runs and
 * is enabled again each time the view is entered.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.Navigation;

namespace Briteza.Bundle.ViewModels.Calibration
{
    public class CalibrationViewModel : StateViewModelBase
    {
        private const int TransitionForwardDelayInMs = 5000;
        private readonly ILogger _logger;
        private bool _isCalibrateEnabled;

        public CalibrationViewModel(ILogger logger)
        {
            _logger = logger;
            CalibrateCommand = new Command(Calibrate);
        }

        public ICommand CalibrateCommand { get; }

        public bool IsCalibrateEnabled
        {
            get => _isCalibrateEnabled;
            private set
            {
                _isCalibrateEnabled = value;
                RaisePropertyChanged();
            }
        }

        public override void OnEntered()
        {
            base.OnEntered();

            IsCalibrateEnabled = true;
        }

        private void Calibrate(object parameter)
        {
            _logger.Information("Starting calibration");
            try
            {
                // Disabled before launching so that repeated clicks do not start the program
                // twice. It stays disabled, even after a failure, until OnEntered runs again.
                IsCalibrateEnabled = false;

                var exePath = Path.Combine(Config.Paths.EyeAssistFolderPath,
                    Constants.SmorgasbordExecutableName);
                Process.Start(exePath, "--startrecalibration");

                // The delay does not wait for the launched process; the forward request fires 5000
                // ms after launch whatever the process does.
                Task.Delay(TransitionForwardDelayInMs).ContinueWith(_ => { TransitionForwardCommand?.Execute(null); });
            }
            catch (System.Exception e)
            {
                _logger.Error("Failed to launch calibration!", e);
                // A launch failure, such as a missing executable, sends the user to the error view
                // instead.
                TransitionToCommand?.Execute("ErrorView");
            }
        }
    }
}
