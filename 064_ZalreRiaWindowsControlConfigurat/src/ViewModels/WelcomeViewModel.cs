/*
 * Drives the welcome page of the configuration guide. It offers one command that opens the
 * purchase page and another that activates a trial license, and it publishes whether the product
 * counts as licensed. License status arrives through the validator's event, which the constructor
 * subscribes to, and entering the page asks the validator to check the stored keys. The
 * funded-device result is read once, at construction, and feeds the rule that decides IsLicensed.
 */
using ZalreRia.EyeAssist.ConfigurationGuide.ViewModels;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.Transitions;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.SharedComponents.Localization;
using System.Windows.Input;
using Tobii.Licensing;
using ZalreRia.SharedComponents.Utilities;
using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Logging;

namespace ZalreRia.WindowsControl.ConfigurationGuide.ViewModels
{
    public sealed class WelcomeViewModel : ConfigurationGuideViewModelBase
    {
        /// <summary>
        /// Backing value for IsLicensed, written only through its setter, which applies the
        /// funded-device override.
        /// </summary>
        private bool _isLicensed;
        private const string WindowsControlPurchaseLink = "https://www.vendor.example/windows-control-2";
        private readonly ILicenseValidator _licenseValidator;

        private readonly WindowsControlTrialPassCondition _windowsControlTrialPassCondition = new WindowsControlTrialPassCondition();
        private readonly WindowsControlTrialLicense _windowsControlTrialLicense = new WindowsControlTrialLicense();
        /// <summary>
        /// Read once in the constructor, so later changes to the device's state are not picked up.
        /// </summary>
        private readonly bool _isFundedEyeMobilePlus;

        public WelcomeViewModel(string name, IMenuController menuController,
                                SettingsProvider settingsProvider,
                                ILocalizedResources localizedResources, 
                                ILicenseValidator licenseValidator, IFundedDeviceHelper fundedDeviceHelper)
           : base(name, menuController, settingsProvider, localizedResources)
        {
            _licenseValidator = licenseValidator;
            IsFooterVisible = false;

            GoToPurchaseCommand = new Command((parameter) =>
                                                  {
                                                      // Process.Start with a URL string passes it to the
                                                      // shell's default handler for that link type.
                                                      System.Diagnostics.Process.Start(WindowsControlPurchaseLink);
                                                  }, (parameter) => true);

            ActivateTrialCommand = new Command((parameter) =>
                                                   {
                                                       ActivateTrial();
                                                   }, (parameter) => _windowsControlTrialLicense.IsActivatable);

            _isFundedEyeMobilePlus = fundedDeviceHelper.IsFundedEyeMobileDevice();
            // The subscription exists before OnEnter runs, so any status raised while stored keys
            // are validated reaches the handler below.
            _licenseValidator.RaiseLicenseStatusEvent += OnRaiseLicenseStatusEvent;
        }

        public ICommand GoToPurchaseCommand { get; private set; }
        public ICommand ActivateTrialCommand { get; private set; }

        public bool IsLicensed
        {
            get { return _isLicensed; }
            set
            {
                // The assigned value is only one input. A funded device whose trial pass condition
                // has not passed counts as licensed regardless: IsPass false with funded true
                // gives true even when value is false, while IsPass true gives just value.
                _isLicensed = (_windowsControlTrialPassCondition.IsPass == false && _isFundedEyeMobilePlus == true) || value;
                // Raised on every assignment, even when the stored value does not change.
                NotifyPropertyChanged("IsLicensed");
            }
        }

        public override void OnEnter(string source, object data = null)
        {
            base.OnEnter(source, data);
            Log.Info("Validating license...");
            _licenseValidator.ValidateStoredKeys();
        }

        private void ActivateTrial()
        {
            _windowsControlTrialLicense.Activate();
            // After activation, the base transition command moves the guide on.
            TransitionCommand.Execute(TransitionDirection.In);
        }

        void OnRaiseLicenseStatusEvent(object sender, LicenseStatusEventArgs licenseStatusEventArgs)
        {
            // Any status other than Valid passes false, which the setter may still turn into true
            // on a funded device.
            IsLicensed = (licenseStatusEventArgs.Status == LicenseStatusEventArgs.LicenseStatus.Valid);
        }
    }
}
