namespace Tobii.Licensing.UI.ViewModel
{
    using System;
    using System.Windows.Input;
    using Tobii.Licensing.Utilities;
    using Tobii.Licensing.Utilities.Keyboard;

    /// <summary>
    /// View model of the licensing window: activates the entered key through the license validator and
    /// shows what the validator reports. Closing the window while unlicensed asks for a shutdown.
    /// </summary>
    public class LicensingViewModel : ViewModelBase
    {
        private readonly ILicenseValidator _licenseValidator;
        private LicensingWindow _window;
        private string _productDescription;
        private string _activationKey;
        private string _message;
        private LicensingState _state = LicensingState.OnlineActivation;
        private bool _isLicensed;

        public LicensingViewModel(ILicenseValidator licenseValidator)
        {
            _licenseValidator = licenseValidator;
            _licenseValidator.RaiseLicenseStatusEvent += OnRaiseLicenseStatusEvent;
            ActivateCommand = new DelegateCommand(() => _licenseValidator.CheckKey(ActivationKey));
        }

        public event EventHandler ShutdownRequested;

        public ICommand ActivateCommand { get; }

        public string ProductDescription
        {
            get { return _productDescription; }
            set
            {
                _productDescription = value;
                NotifyPropertyChanged(() => ProductDescription);
            }
        }

        public string ActivationKey
        {
            get { return _activationKey; }
            set
            {
                _activationKey = value;
                NotifyPropertyChanged(() => ActivationKey);
            }
        }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                NotifyPropertyChanged(() => Message);
            }
        }

        public LicensingState State
        {
            get { return _state; }
            private set
            {
                _state = value;
                NotifyPropertyChanged(() => State);
            }
        }

        public void Show()
        {
            if (_window == null)
            {
                _window = new LicensingWindow { DataContext = this };
                _window.Closed += OnWindowClosed;
            }

            _window.Show();
        }

        public void Hide()
        {
            _window?.Hide();
            WindowsOnScreenKeyboard.Close();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            _window = null;
            WindowsOnScreenKeyboard.Close();
            if (!_isLicensed)
            {
                ShutdownRequested.Raise(this);
            }
        }

        private void OnRaiseLicenseStatusEvent(object sender, LicenseStatusEventArgs e)
        {
            Message = e.Message;
            switch (e.Status)
            {
                case LicenseStatusEventArgs.LicenseStatus.Activated:
                case LicenseStatusEventArgs.LicenseStatus.Valid:
                    _isLicensed = true;
                    State = LicensingState.ActivationSuccessful;
                    break;
                case LicenseStatusEventArgs.LicenseStatus.Deactivated:
                    _isLicensed = false;
                    State = LicensingState.DeactivationSuccessful;
                    break;
                case LicenseStatusEventArgs.LicenseStatus.Expired:
                    _isLicensed = false;
                    State = LicensingState.LicenseExpired;
                    break;
                case LicenseStatusEventArgs.LicenseStatus.NotValidatedIsOffline:
                    State = LicensingState.OnlineActivationWithOfflineOption;
                    break;
                case LicenseStatusEventArgs.LicenseStatus.Invalid:
                    _isLicensed = false;
                    State = LicensingState.OnlineActivation;
                    break;
            }
        }
    }
}
