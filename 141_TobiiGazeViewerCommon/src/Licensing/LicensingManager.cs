using System;
using System.Timers;
using Tobii.Licensing;
using Tobii.Licensing.Utilities;
using ZalreRia.SharedComponents.Licensing;

namespace Tobii.GazeViewer.Common.Licensing
{
    /// <summary>
    /// Class implementing a license validation manager.
    /// </summary>
    public class LicensingManager : ILicensingManager, IDisposable
    {
        /// <summary>
        /// Polling period for ValidateStoredKeys. The timer starts in the constructor, so polling
        /// runs before any MonitorLicense call.
        /// </summary>
        private const int RequeryPeriodMilliseconds = 10000;

        private readonly ILicenseLogger _licenseLogger;
        private readonly ILicenseValidator _licenseValidator;

        private Timer _timer;
        /// <summary>
        /// Null until the first status arrives, so the first status always raises
        /// LicenseFeatureChanged. After that, only a change between licensed and unlicensed raises
        /// it.
        /// </summary>
        private bool? _licensed;

        public LicensingManager()
        {
            _licenseLogger = new LicenseLogger();
            var licenseBlob = LicenseBlobFactory.Create(QlmLicenseProduct.TobiiGazeViewer);
            var licenseWrapper = LicenseFactory.CreateLicenseObjectWrapper(_licenseLogger, licenseBlob);
            _licenseValidator = LicenseFactory.CreateLicenseValidator(licenseWrapper, _licenseLogger);

            // No SynchronizingObject is set, so Elapsed runs on a thread-pool thread, not the UI
            // thread.
            _timer = new Timer {Enabled = true, AutoReset = true, Interval = RequeryPeriodMilliseconds};
            _timer.Elapsed += TimerOnElapsed;
        }

        /// <summary>
        /// Event indicating changes in a license product feature status.
        /// </summary>
        public event EventHandler<LicenseFeatureChangedEventArgs> LicenseFeatureChanged;

        /// <summary>
        /// Event indicating monitoring of license statuses started.
        /// </summary>
        public event EventHandler MonitorStarted;

        /// <summary>
        /// Event indicating monitoring of license statuses paused.
        /// </summary>
        public event EventHandler MonitorPaused;

        /// <summary>
        /// Is the licensing manager monitoring the license status?
        /// </summary>
        public bool IsMonitoring
        {
            get { return _timer.Enabled; }
        }

        /// <summary>
        /// Get the license validator.
        /// </summary>
        public ILicenseValidator CreateLicenseValidator()
        {
            return _licenseValidator;
        }

        /// <summary>
        /// Start monitoring a license product.
        /// Calling this method multiple times (for the same product) will lead to monitoring being restarted.
        /// </summary>
        /// <param name="product">License product to monitor.</param>
        public void MonitorLicense(QlmLicenseProduct product)
        {
            MonitorLicense(product, 0, 0);
        }

        /// <summary>
        /// Start monitoring a license product.
        /// Calling this method multiple times (for the same product) will lead to monitoring being restarted.
        /// </summary>
        /// <param name="product">License product to monitor.</param>
        /// <param name="featureSet">Feature set to monitor.</param>
        /// <param name="featureId">Feature ID to monitor.</param>
        public void MonitorLicense(QlmLicenseProduct product, int featureSet, int featureId)
        {
            // Removing the handler before adding it means repeated calls leave exactly one
            // subscription and one event per status.
            _licenseValidator.RaiseLicenseStatusEvent -= LicenseValidatorOnRaiseLicenseStatusEvent;
            _licenseValidator.RaiseLicenseStatusEvent += LicenseValidatorOnRaiseLicenseStatusEvent;
            _timer.Start();
            MonitorStarted.Raise(this);
        }

        /// <summary>
        /// Pause monitoring of all license statuses.
        /// </summary>
        public void PauseMonitor()
        {
            _licenseLogger.Info("Pausing monitoring of all license statuses.");
            _timer.Stop();
            MonitorPaused.Raise(this);
        }

        /// <summary>
        /// Resume monitoring of all license statuses.
        /// </summary>
        public void ResumeMonitor()
        {
            _licenseLogger.Info("Resuming monitoring of all license statuses.");
            _timer.Start();
            MonitorStarted.Raise(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of all resources used.
        /// </summary>
        /// <param name="disposing">Dispose all disposable resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Checking for null turns a second Dispose into a no-op.
            if (disposing && _timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= TimerOnElapsed;
                _timer = null;
            }
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            RefreshLicenseStatus();
        }

        private void RefreshLicenseStatus()
        {
            _licenseValidator.ValidateStoredKeys();
        }

        private void LicenseValidatorOnRaiseLicenseStatusEvent(object sender, LicenseStatusEventArgs args)
        {
            // Only Ok and SustainedOkGraceOnline count as licensed. Every other status is treated
            // as unlicensed.
            var nowLicensed = args.Status == LicenseStatusEventArgs.LicenseStatus.Ok ||
                              args.Status == LicenseStatusEventArgs.LicenseStatus.SustainedOkGraceOnline;

            if (_licensed == nowLicensed)
                return;

            _licensed = nowLicensed;
            // The event always reports TobiiGazeViewer with feature set 0 and feature id 0.
            LicenseFeatureChanged.Raise(this, new LicenseFeatureChangedEventArgs(
                new LicenseFeature(
                    product: QlmLicenseProduct.TobiiGazeViewer,
                    featureSet: 0,
                    featureId: 0)
                {
                    IsEnabled = nowLicensed
                }));
        }
    }
}
