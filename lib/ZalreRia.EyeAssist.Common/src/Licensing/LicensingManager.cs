namespace ZalreRia.EyeAssist.Common.Licensing
{
    using System;
    using System.Timers;
    using Client.Server;
    using SharedComponents.Extensions;
    using SharedComponents.Licensing;
    using Tobii.Licensing;

    /// <summary>
    /// Monitors the licence of an EyeAssist product with the licence library: the stored keys are
    /// validated when monitoring starts, every ten seconds while it runs, and again whenever the
    /// connection to the EyeAssist server is made. The product's feature is reported enabled only while
    /// the library validates a licence as Ok (or Ok within the online grace period).
    /// </summary>
    public class LicensingManager : SharedComponents.Utilities.DisposableBase, ILicensingManager
    {
        private const int RequeryPeriodMilliseconds = 10000;

        private readonly IServerManager _serverManager;
        private readonly ILicenseLogger _licenseLogger = new LicenseLogger();
        private readonly Timer _timer = new Timer(RequeryPeriodMilliseconds) { AutoReset = true };
        private ILicenseValidator _licenseValidator;
        private QlmLicenseProduct _product = QlmLicenseProduct.WindowsControl;
        private int _featureSet;
        private int _featureId;
        private bool? _isLicensed;

        public LicensingManager(IServerManager serverManager)
        {
            _serverManager = serverManager;
            _timer.Elapsed += OnTimerElapsed;
            _serverManager.CommunicationStateChanged += OnCommunicationStateChanged;
        }

        public event EventHandler<LicenseFeatureChangedEventArgs> LicenseFeatureChanged;

        public event EventHandler MonitorStarted;

        public event EventHandler MonitorPaused;

        public bool IsMonitoring
        {
            get { return _timer.Enabled; }
        }

        /// <summary>
        /// The validator of the monitored product (Windows Control until another is monitored).
        /// </summary>
        public ILicenseValidator CreateLicenseValidator()
        {
            if (_licenseValidator == null)
            {
                _licenseValidator = LicenseFactory.CreateLicenseValidator(_licenseLogger, LicenseBlobFactory.Create(_product));
                _licenseValidator.RaiseLicenseStatusEvent += OnLicenseStatus;
            }

            return _licenseValidator;
        }

        public void MonitorLicense(QlmLicenseProduct product)
        {
            MonitorLicense(product, 0, 0);
        }

        public void MonitorLicense(QlmLicenseProduct product, int featureSet, int featureId)
        {
            if (_licenseValidator != null && product != _product)
            {
                _licenseValidator.RaiseLicenseStatusEvent -= OnLicenseStatus;
                _licenseValidator.Dispose();
                _licenseValidator = null;
            }

            _product = product;
            _featureSet = featureSet;
            _featureId = featureId;
            _isLicensed = null;
            _timer.Start();
            MonitorStarted.Raise(this);
            Validate();
        }

        public void PauseMonitor()
        {
            _licenseLogger.Info("Pausing monitoring of all license statuses.");
            _timer.Stop();
            MonitorPaused.Raise(this);
        }

        public void ResumeMonitor()
        {
            _licenseLogger.Info("Resuming monitoring of all license statuses.");
            _timer.Start();
            MonitorStarted.Raise(this);
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _serverManager.CommunicationStateChanged -= OnCommunicationStateChanged;
                _timer.Stop();
                _timer.Elapsed -= OnTimerElapsed;
                _timer.Dispose();
                if (_licenseValidator != null)
                {
                    _licenseValidator.RaiseLicenseStatusEvent -= OnLicenseStatus;
                    _licenseValidator.Dispose();
                }
            }
        }

        private void Validate()
        {
            CreateLicenseValidator().ValidateStoredKeys();
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Validate();
        }

        private void OnCommunicationStateChanged(object sender, CommunicationStateChangedEventArgs e)
        {
            if (e.IsConnected && IsMonitoring)
            {
                Validate();
            }
        }

        private void OnLicenseStatus(object sender, LicenseStatusEventArgs e)
        {
            var isLicensed = e.Status == LicenseStatusEventArgs.LicenseStatus.Ok || e.Status == LicenseStatusEventArgs.LicenseStatus.SustainedOkGraceOnline;
            if (_isLicensed == isLicensed)
            {
                return;
            }

            _isLicensed = isLicensed;
            LicenseFeatureChanged.Raise(this, new LicenseFeatureChangedEventArgs(new LicenseFeature(_product, _featureSet, _featureId) { IsEnabled = isLicensed }));
        }
    }
}
