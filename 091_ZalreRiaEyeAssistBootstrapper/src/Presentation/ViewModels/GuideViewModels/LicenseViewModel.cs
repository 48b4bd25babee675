/*
 * Backs the license page. IsLicenseAccepted and its inverse IsLicenseDeclined share one field, and
 * both are notified on every change. InstallCommand raises MoveNext without checking acceptance.
 */
using System.Windows;
using System.Windows.Input;
using ZalreRia.EyeAssist.Bootstrapper.Services;

namespace ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels.GuideViewModels
{
    public class LicenseViewModel : PageViewModel
    {
        private readonly ILogService _logService;

        private bool _licenseAccepted;

        public LicenseViewModel(ILogService logService)
        {
            _logService = logService;
            CloseCommand = new DelegateCommand(()=> Application.Current.MainWindow.Close());
            InstallCommand = new DelegateCommand(RaiseMoveNext);
        }

        public ICommand CloseCommand { get; set; }

        public ICommand InstallCommand { get; set; }

        public bool IsLicenseDeclined
        {
            get { return !IsLicenseAccepted; }
            set { IsLicenseAccepted = !value; }
        }

        public bool IsLicenseAccepted
        {
            get
            {
                return _licenseAccepted;
            }
            set
            {
                // Only a real change is logged and notified, so setting the current value again
                // through either property does nothing.
                if (value != _licenseAccepted)
                {
                    _logService.Info("License agreement accepted: " + value);
                    _licenseAccepted = value;
                    NotifyPropertyChanged(() => IsLicenseDeclined);
                    NotifyPropertyChanged(() => IsLicenseAccepted);
                }
            }
        }
    }
}
