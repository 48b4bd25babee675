/*
 * A licensing manager that only supports validation: it builds one license validator for the
 * WindowsControl product on first request and returns that same instance on every later call.
 * Monitoring is not supported, so the monitor methods throw, the monitor events drop their
 * handlers and IsMonitoring stays false. Disposing the manager also disposes the cached validator,
 * if one was ever created.
 */
using System;
using Tobii.Licensing;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Utilities;
using DisposableBase = ZalreRia.SharedComponents.Utilities.DisposableBase;

namespace ZalreRia.WindowsControl.Settings.Models
{
    public class WindowsControlSettingsLicensingManager : DisposableBase, ILicensingManager
    {
        private readonly ILicenseLogger _licenseLogger;
        private ILicenseValidator _licenseValidator;

        public WindowsControlSettingsLicensingManager()
        {
            _licenseLogger = new LicenseLogger();
        }

        /// <summary>
        /// Subscribing throws NotSupportedException, so callers must not attach a handler, while
        /// unsubscribing does nothing.
        /// </summary>
        public event EventHandler<LicenseFeatureChangedEventArgs> LicenseFeatureChanged
        {
            add
            {
                throw new NotSupportedException();
            }
            remove
            {
            }
        }

        /// <summary>
        /// Handlers are accepted and dropped, and the event is never raised.
        /// </summary>
        public event EventHandler MonitorStarted
        {
            add
            {
            }
            remove
            {
            }
        }

        public event EventHandler MonitorPaused
        {
            add
            {
            }
            remove
            {
            }
        }

        public bool IsMonitoring
        {
            get
            {
                return false;
            }
        }

        public ILicenseValidator CreateLicenseValidator()
        {
            // The validator is created on the first call only; the manager keeps it and disposes
            // it in Dispose.
            if (_licenseValidator == null)
            {
                var windowsControlLicenseBlob = LicenseBlobFactory.Create(QlmLicenseProduct.WindowsControl);
                _licenseValidator = LicenseFactory.CreateLicenseValidator(_licenseLogger, windowsControlLicenseBlob);
            }

            return _licenseValidator;
        }

        public void MonitorLicense(QlmLicenseProduct product)
        {
            throw new NotSupportedException();
        }

        public void MonitorLicense(QlmLicenseProduct product, int featureSet, int featureId)
        {
            throw new NotSupportedException();
        }

        public void PauseMonitor()
        {
            throw new NotSupportedException();
        }

        public void ResumeMonitor()
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            // The null check covers a manager that is disposed before CreateLicenseValidator was
            // ever called.
            _licenseValidator?.Dispose();
        }
    }
}
