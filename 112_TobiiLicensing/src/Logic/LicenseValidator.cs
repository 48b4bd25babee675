/*
 * Validates, activates and releases license keys through wrapper objects and reports each outcome
 * through a status event. Wrappers come from GetLicense, which reuses a cached wrapper with the
 * same activation key or builds a new one from the shared license blob, and they are kept in the
 * _licences cache. Entry points such as CheckKeys, ValidateKey and ValidateStoredKeys run
 * validation and then EvaluateLicense, which reads the status flags and hands off to one of the
 * Handle methods. Those methods may release, uncache or store the license. Reactivation re-enters
 * CheckKeys with events muted by a shared flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tobii.Licensing.KeyStore;
using Tobii.Licensing.Properties;

namespace Tobii.Licensing.Logic
{
    internal class LicenseValidator : ILicenseValidator, IDisposable
    {
        /// <summary>
        /// Passed to LicenseFactory every time a new wrapper is built, whether for a cached license
        /// or for the temporary reader in GetStoredKeys.
        /// </summary>
        private readonly LicenseBlob _licenseBlob;
        private readonly ILicenseLogger _licenseLogger;

        /// <summary>
        /// Cache of known licenses. CacheLicense keeps at most one entry per activation key, as
        /// judged by ActivationKeyEquals. Entries are removed on successful release and on invalid
        /// or offline handling.
        /// </summary>
        private readonly IList<ILicenseObjectWrapper> _licences = new List<ILicenseObjectWrapper>();
        private bool _disposed;
        /// <summary>
        /// True only while ReactivateLicense runs, so the inner release and check raise no status
        /// events.
        /// </summary>
        private bool _isSilentLicenseHandling;

        /// <summary>
        /// Only the wrapper's blob is kept; the wrapper passed in is not added to the cache.
        /// </summary>
        public LicenseValidator(ILicenseObjectWrapper licenseObject, ILicenseLogger licenseLogger) : this(licenseObject.LicenseBlob, licenseLogger)
        {
        }

        public LicenseValidator(LicenseBlob licenseBlob, ILicenseLogger licenseLogger)
        {
            _licenseBlob = licenseBlob;
            _licenseLogger = licenseLogger;
        }

        public event EventHandler<LicenseStatusEventArgs> RaiseLicenseStatusEvent;

        public IList<ILicenseObjectWrapper> Licenses
        {
            get { return _licences; }
        }

        public void CheckKey(string activationKey)
        {
            // An empty computer key makes CheckKeys take the online activation path.
            CheckKeys(activationKey, string.Empty);
        }

        /// <summary>
        /// The license is cached before activation, because ActivateLicense looks it up again by
        /// key and writes the returned computer key onto that cached object. A non-empty computer
        /// key skips activation. A failed activation returns early, since the activation handler
        /// has already uncached it and raised an event.
        /// </summary>
        public void CheckKeys(string activationKey, string computerKey)
        {
            var license = GetLicense(activationKey, computerKey);

            CacheLicense(license);

            if (string.IsNullOrEmpty(computerKey))
            {
                if (!ActivateLicense(license))
                    return;
            }

            StoreLicense(license);

            ValidateLicense(license);
            EvaluateLicense(license);
        }

        /// <summary>
        /// ORs the answer over every cached license and stops at the first one that reports
        /// success. An empty cache gives false, and a null Success counts as false.
        /// </summary>
        public bool IsFeatureEnabled(int featureSet, int featureId)
        {
                bool returnStatus = false;

                foreach (ILicenseObjectWrapper o in _licences)
                {
                    LicenseReturnData data = o.IsFeatureEnabled(featureSet, featureId);

                    returnStatus = returnStatus || (data.Success.HasValue && data.Success.Value);

                    if (returnStatus)
                        break;
                }

                return returnStatus;
        }

        public void ValidateKey(string activationKey)
        {
            // Searches the cache only. Keys that exist on disk but were never loaded land in the
            // warning branch.
            var license = _licences.FirstOrDefault(l => l.ActivationKey.ActivationKeyEquals(activationKey));
            if (license != null)
            {
                ValidateLicense(license);
                var licenseStatus = license.GetStatus();

                // Any machine, product, version or general key-invalid flag triggers a release and
                // fresh activation, then one more validation before evaluation.
                if (IsTrue(licenseStatus, LicenseValidStatus.KeyMachineInvalid) ||
                    IsTrue(licenseStatus, LicenseValidStatus.KeyProductInvalid) ||
                    IsTrue(licenseStatus, LicenseValidStatus.KeyVersionInvalid) ||
                    IsTrue(licenseStatus, LicenseValidStatus.KeyInvalid))
                {
                    ReactivateLicense(license);

                    ValidateLicense(license);
                }

                EvaluateLicense(license);
            }
            else
            {
                _licenseLogger.Warning(string.Format(CultureInfo.InvariantCulture, "No license for activation key '{0}' found in cache. Try calling ReadStoredKeys() and try again, or the license doesn't exist.",
                                                     activationKey));
            }
        }

        public void ValidateStoredKeys()
        {
            if (GetStoredKeys())
            {
                // Runs backwards because handling can remove the current entry; removals at index
                // i or above leave lower indexes in place.
                for (int i = _licences.Count - 1; i >= 0; i--)
                {
                    ILicenseObjectWrapper license = _licences[i];

                    ValidateLicense(license);

                    var licenseStatus = license.GetStatus();

                    if (IsTrue(licenseStatus, LicenseValidStatus.KeyMachineInvalid) ||
                        IsTrue(licenseStatus, LicenseValidStatus.KeyProductInvalid) ||
                        IsTrue(licenseStatus, LicenseValidStatus.KeyVersionInvalid) ||
                        IsTrue(licenseStatus, LicenseValidStatus.KeyInvalid))
                    {
                        ReactivateLicense(license);

                        ValidateLicense(license);
                    }

                    EvaluateLicense(license);
                }
            }
            else
            {
                _licenseLogger.Info("No license keys on this computer");
                // All key and message fields are null, with a zero day count, to signal that
                // nothing is stored.
                OnRaiseLicenseStatusEvent(null, null, null, LicenseStatusEventArgs.LicenseStatus.None, DateTime.MinValue, 0);
            }
        }

        public void ReadStoredKeys()
        {
            if (GetStoredKeys())
            {
                _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "{0} licenses found.", _licences.Count));

                // Reports each license, in reverse cache order, as existing without validating it.
                for (int i = _licences.Count - 1; i >= 0; i--)
                {
                    var license = _licences[i];

                    OnRaiseLicenseStatusEvent(license.ActivationKey, license.ComputerKey,
                                              Resources.KeysExist,
                                              LicenseStatusEventArgs.LicenseStatus.Exists, license.ExpiryDate,
                                              license.DaysLeft);
                }
            }
            else
            {
                OnRaiseLicenseStatusEvent(null, null, null, LicenseStatusEventArgs.LicenseStatus.None, DateTime.MinValue, 0);
            }
        }

        public void ReleaseLicense()
        {
            ReleaseLicense(false);
        }

        public void ReleaseLicense(bool isOffline)
        {
            ReleaseAllLicenses(isOffline);
        }

        public void ReleaseLicense(string activationKey)
        {
            ReleaseLicense(activationKey, false);
        }

        public void ReleaseLicense(string activationKey, bool isOffline)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Releasing license for activation key '{0}'...", activationKey));

            // When the key is not cached, this builds a fresh wrapper that is not cached.
            var license = GetLicense(activationKey);

            // Read before the release so the events can still report it.
            var computerKey = license.ComputerKey;

            var data = license.ReleaseLicense();
            // Only a full success removes the entry from the cache. In the "not found" branch the
            // release happens locally and no event is raised. In the offline branch with isOffline
            // set, the license is released locally and reported as deactivated but stays cached.
            if (data.Success.HasValue && data.Success.Value)
            {
                _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "License for activation key '{0}' released.", activationKey));
                        _licences.Remove(license);
                        OnRaiseLicenseStatusEvent(activationKey, computerKey, Resources.DeactivatedKey,
                                                  LicenseStatusEventArgs.LicenseStatus.Deactivated, DateTime.MinValue, 0);
            }
            else if (data.Message.Contains("not found"))
            {
                license.ReleaseLicense(true);
            }
            else if (data.Message.Contains("offline"))
            {
                if (isOffline)
                {
                    _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Releasing license for activation key '{0}' offline.", activationKey));
                    license.ReleaseLicense(true);

                    OnRaiseLicenseStatusEvent(activationKey, computerKey, Resources.DeactivatedKey,
                                              LicenseStatusEventArgs.LicenseStatus.Deactivated, DateTime.MinValue, 0);
                }
                else
                {
                    _licenseLogger.Warning(string.Format(CultureInfo.InvariantCulture, "Releasing license for activation key '{0}' failed, was offline.", activationKey));
                    // A day count of -1 marks the failed offline deactivation.
                    OnRaiseLicenseStatusEvent(activationKey, computerKey, Resources.DeactivatedKeyOffline,
                                              LicenseStatusEventArgs.LicenseStatus.DeactivationFailed, DateTime.MinValue,
                                              -1);
                }
            }
            else
            {
                _licenseLogger.Warning(string.Format(CultureInfo.InvariantCulture, "Releasing license for activation key '{0}' failed{1}{2}", activationKey, Environment.NewLine, data.Message));
                OnRaiseLicenseStatusEvent(activationKey, computerKey, Resources.NoKeyToDeactivate,
                                          LicenseStatusEventArgs.LicenseStatus.None, DateTime.MinValue, 0);
            }
        }

        public void ReleaseAllLicenses()
        {
            ReleaseAllLicenses(false);
        }

        public void ReleaseAllLicenses(bool isOffline)
        {
            // Runs backwards because each successful release removes its entry from _licences.
            for (int i = _licences.Count - 1; i >= 0; i--)
            {
                var license = _licences[i];

                ReleaseLicense(license.ActivationKey, isOffline);
            }
        }

        #region Dispose Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless. Only the managed path disposes the
            // cached wrappers; the list itself is not cleared.
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var license in _licences)
                    {
                        license.Dispose();
                    }
                }

                _disposed = true;
            }
        }

        #endregion

        protected virtual void OnRaiseLicenseStatusEvent(string activationKey, string computerKey, string message,
                                                         LicenseStatusEventArgs.LicenseStatus status, DateTime expireDate, int daysLeft)
        {
            if (_isSilentLicenseHandling)
                return;

            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate.
            var raiseLicenseStatusEvent = RaiseLicenseStatusEvent;
            if (raiseLicenseStatusEvent != null)
            {
                var licenseStatus = new LicenseStatusEventArgs(activationKey, computerKey, message, status, expireDate, daysLeft);
                raiseLicenseStatusEvent(this, licenseStatus);
            }
        }

        /// <summary>
        /// True when either value's bits are a subset of the other's. With value1 = 0b0110 and
        /// value2 = 0b0010, one &amp; two = 0b0010 equals two, so the result is true. With 0b0001
        /// and 0b0010 the AND is 0, which matches neither, so it is false. A zero value1 makes the
        /// first test true.
        /// </summary>
        private static bool IsTrue(LicenseValidStatus value1, LicenseValidStatus value2)
        {
            var one = (int)value1;
            var two = (int)value2;

            return ((one & two) == one) || ((one & two) == two);
        }

        private static void StoreLicense(ILicenseObjectWrapper license)
        {
            license.Store();
        }

        private void EvaluateLicense(ILicenseObjectWrapper license)
        {
            // The checks run in priority order: invalid flags first, then tampering, then the
            // permanent or demo cases. A status matching none of these raises no event and changes
            // nothing.
            var licenseStatus = license.GetStatus();

            if (IsTrue(licenseStatus, LicenseValidStatus.KeyExceededAllowedInstances) ||
                IsTrue(licenseStatus, LicenseValidStatus.KeyMachineInvalid) ||
                IsTrue(licenseStatus, LicenseValidStatus.KeyProductInvalid) ||
                IsTrue(licenseStatus, LicenseValidStatus.KeyVersionInvalid) ||
                IsTrue(licenseStatus, LicenseValidStatus.KeyInvalid))
            {
                _licenseLogger.Warning(string.Format(CultureInfo.InvariantCulture, "Evaluating status for license with activation key '{0}' resulted in invalid ({1}).", license.ActivationKey, licenseStatus));

                HandleInvalidLicense(license);
            }
            else if (IsTrue(licenseStatus, LicenseValidStatus.KeyTampered))
            {
                _licenseLogger.Warning(string.Format(CultureInfo.InvariantCulture, "Evaluating status for license with activation key '{0}' resulted in invalid (key tampered).", license.ActivationKey));

                HandleInvalidLicense(license, Resources.TamperedWith);
            }
            else if (IsTrue(licenseStatus, LicenseValidStatus.KeyPermanent) ||
                     IsTrue(licenseStatus, LicenseValidStatus.KeyDemo))
            {
                // Among permanent or demo keys, expiry wins over needing activation, and only a
                // key with neither flag goes on to the server check.
                if (IsTrue(licenseStatus, LicenseValidStatus.KeyExpired))
                {
                    _licenseLogger.Warning(string.Format(CultureInfo.InvariantCulture, "Evaluating status for license with activation key '{0}' resulted in expired.", license.ActivationKey));

                    HandleExpiredLicense(license);
                }
                else if (IsTrue(licenseStatus, LicenseValidStatus.KeyNeedsActivation))
                {
                    _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Evaluating status for license with activation key '{0}' resulted in requires activation.", license.ActivationKey));

                    HandleRequiresActivationLicense(license);
                }
                else
                {
                    _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Evaluating status for license with activation key '{0}' resulted in valid.", license.ActivationKey));

                    HandleValidLicense(license);
                }
            }
        }

        private void CacheLicense(ILicenseObjectWrapper license)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Adding license with activation key '{0}' to the cache...", license.ActivationKey));

            // Duplicates by activation key are silently skipped, so the first wrapper cached for a
            // key is kept.
            if (_licences.All(l => !l.ActivationKey.ActivationKeyEquals(license.ActivationKey)))
                _licences.Add(license);
        }

        private void UncacheLicense(ILicenseObjectWrapper license)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Removing license with activation key '{0}' from the cache...", license.ActivationKey));

            // Removed entries are disposed here, so a wrapper must not be used by other code after
            // it is uncached.
            if (_licences.Contains(license))
            {
                _licences.Remove(license);
                license.Dispose();
            }
        }

        private bool ActivateLicense(ILicenseObjectWrapper license)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Activating license with activation key '{0}'...", license.ActivationKey));

            // The raw activation reply's Message is parsed into structured return data before any
            // branch is chosen.
            var activateMessage = license.Activate();
            var returnData = license.ParseResponse(activateMessage.Message);

            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Activation message for activation key '{0}': {1}", license.ActivationKey, returnData.Message));

            if (returnData.Success.HasValue && returnData.Success.Value)
            {
                // Looks the license up again by the returned activation key and stores the
                // returned computer key on it. Because CheckKeys cached the license first, this
                // finds the cached object.
                GetLicense(returnData.ActivationKey, returnData.ComputerKey).ComputerKey = returnData.ComputerKey;
                OnRaiseLicenseStatusEvent(returnData.ActivationKey, returnData.ComputerKey, Resources.ActivatedKey,
                                          LicenseStatusEventArgs.LicenseStatus.Activated, license.ExpiryDate, license.DaysLeft);
                return true;
            }
           else if (returnData.Message.Contains("offline"))
            {
                _licenseLogger.Error(string.Format(CultureInfo.InvariantCulture, "Error activating license with activation key '{0}': No contact with server.", license.ActivationKey));

                HandleSystemIsOffline(license, Resources.NoContact);
                return false;
            }
            else if (returnData.Message.Contains("time"))
            {
                _licenseLogger.Error(
                    string.Format(CultureInfo.InvariantCulture,
                        "Error activating license with activation key '{0}': Invalid License => Clock Error.",
                        license.ActivationKey));

                HandleInvalidLicense(license, Resources.ClockError);
                return false;
            }
            else if (returnData.Message.Contains("Computer Name"))
            {
                _licenseLogger.Error(
                    string.Format(CultureInfo.InvariantCulture,
                        "Error activating license with activation key '{0}': Invalid License => Active on another computer.",
                        license.ActivationKey));

                // The AnotherComputer resource is used as a format string with the reported
                // computer name.
                HandleInvalidLicense(license, string.Format(CultureInfo.InvariantCulture, Resources.AnotherComputer, returnData.ComputerName));
                return false;
            }
            else if (returnData.Message.Contains("expired"))
            {
                _licenseLogger.Error(string.Format(CultureInfo.InvariantCulture, "Error activating license with activation key '{0}': License expired.", license.ActivationKey));

                HandleInvalidLicense(license, returnData.Message);
                return false;
            }
            else
            {
                _licenseLogger.Error(string.Format(CultureInfo.InvariantCulture, "Error activating license with activation key '{0}': Unknown.", license.ActivationKey));

                HandleInvalidLicense(license);
                return false;
            }
        }

        private void ValidateLicense(ILicenseObjectWrapper license)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Validating license with activation key '{0}'...", license.ActivationKey));

            // Validation updates the wrapper's status for a later GetStatus call. Its message is
            // only logged.
            var returnData = license.Validate();
            if (!string.IsNullOrEmpty(returnData.Message))
                _licenseLogger.Info(returnData.Message);
        }

        private void HandleValidLicense(ILicenseObjectWrapper license)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Handling a valid license for activation key '{0}'. Will evaluate against the server and cache if still valid...", license.ActivationKey));

            // Stores and reports the license as valid only if the server checks pass. Otherwise
            // EvaluateAgainstServer has already handled it as invalid or reported the missing key.
            if (EvaluateAgainstServer(license))
            {
                StoreLicense(license);

                OnRaiseLicenseStatusEvent(license.ActivationKey, license.ComputerKey,
                                          Resources.ActivatedKey, LicenseStatusEventArgs.LicenseStatus.Valid,
                                          license.ExpiryDate, license.DaysLeft);
            }
        }

        private void HandleInvalidLicense(ILicenseObjectWrapper license, string customMessage = "")
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Handling an invalid license for activation key '{0}'. Will release and uncache the license...", license.ActivationKey));

            // The generic InvalidKey text applies unless a non-empty custom message is given.
            var message = Resources.InvalidKey;

            if (!string.IsNullOrEmpty(customMessage))
                message = customMessage;

            // The release comes before uncaching because uncaching disposes the wrapper. The event
            // afterwards still reads its key and dates.
            license.ReleaseLicense(true);
            UncacheLicense(license);

            OnRaiseLicenseStatusEvent(license.ActivationKey, license.ComputerKey,
                                      message, LicenseStatusEventArgs.LicenseStatus.Invalid, license.ExpiryDate,
                                      license.DaysLeft);
        }

        private void HandleSystemIsOffline(ILicenseObjectWrapper license, string customMessage = "")
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Handling an offline license for activation key '{0}'. Will uncache the license...", license.ActivationKey));

            // The wrapper is uncached and disposed without any release, unlike the invalid path.
            UncacheLicense(license);

            OnRaiseLicenseStatusEvent(license.ActivationKey, license.ComputerKey,
                                      customMessage,
                                      LicenseStatusEventArgs.LicenseStatus.NotValidatedIsOffline, license.ExpiryDate,
                                      license.DaysLeft);
        }

        /// <summary>
        /// Only reports expiry. The license stays cached and stored.
        /// </summary>
        private void HandleExpiredLicense(ILicenseObjectWrapper license)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Handling an expired license for activation key '{0}'...", license.ActivationKey));

            OnRaiseLicenseStatusEvent(license.ActivationKey, license.ComputerKey,
                                      Resources.ExpiredKey, LicenseStatusEventArgs.LicenseStatus.Expired,
                                      license.ExpiryDate, license.DaysLeft);
        }

        private void HandleRequiresActivationLicense(ILicenseObjectWrapper license)
        {
            // The activation result is ignored here; ActivateLicense raises its own success or
            // failure events.
            ActivateLicense(license);
        }

        private bool EvaluateAgainstServer(ILicenseObjectWrapper license)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Evaluating license with activation key '{0}' against the server...", license.ActivationKey));

            // An empty activation key gets the NoKeyToVerify event and a false result without
            // calling the server.
            if (string.IsNullOrEmpty(license.ActivationKey))
            {
                OnRaiseLicenseStatusEvent(license.ActivationKey, license.ComputerKey,
                                          Resources.NoKeyToVerify, LicenseStatusEventArgs.LicenseStatus.None, DateTime.MinValue, 0);
                return false;
            }

            // Revocation is checked before the illegal-computer check. A Success of true in either
            // one means the license is handled as invalid and the method returns false.
            var returnData = license.IsRevoked();

            if (returnData.Success.HasValue && returnData.Success.Value)
            {
                _licenseLogger.Warning(string.Format(CultureInfo.InvariantCulture, "Evaluating license with activation key '{0}' against the server resulted in that the license has been revoked on the server side. Treating license as invalid...", license.ActivationKey));
                HandleInvalidLicense(license);
                return false;
            }

            returnData = license.IsIllegalComputer();

            if (returnData.Success.HasValue && returnData.Success.Value)
            {
                _licenseLogger.Warning(string.Format(CultureInfo.InvariantCulture, "Evaluating license with activation key '{0}' against the server resulted in that the license is activated on another computer. Treating license as invalid...", license.ActivationKey));
                HandleInvalidLicense(license);
                return false;
            }

            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Evaluating license with activation key '{0}' against the server resulted in that the license is valid.", license.ActivationKey));

            return true;
        }

        private bool GetStoredKeys()
        {
            _licenseLogger.Info("Getting stored keys...");

            // A temporary wrapper built from the blob alone, used only to read the stored key
            // list. The using block disposes it after the loop.
            using (var license = LicenseFactory.CreateLicenseObjectWrapper(_licenseLogger, _licenseBlob))
            {
                var storedKeys = license.ReadLicenseKeysFromDisk();

                if (storedKeys == null || storedKeys.Length == 0)
                {
                    _licenseLogger.Info("No keys stored on this machine.");
                    return false;
                }

                foreach (var key in storedKeys)
                {
                    // Keys already cached resolve to their existing wrappers, with their computer
                    // key and id left unchanged. New keys get fresh wrappers carrying the stored
                    // values.
                    var license2 = GetLicense(key.ActivationKey, key.ComputerKey, key.ComputerId);

                    CacheLicense(license2);
                }
            }

            return true;
        }

        private void ReactivateLicense(ILicenseObjectWrapper license)
        {
            _licenseLogger.Info(string.Format(CultureInfo.InvariantCulture, "Reactivating license with activation key '{0}'...", license.ActivationKey));

            // Muting events here means the outer caller's later EvaluateLicense reports the final
            // state, not the intermediate release and activation.
            _isSilentLicenseHandling = true;

            // Copied before the release, which may remove and dispose the wrapper.
            var activationKey = license.ActivationKey;

            ReleaseLicense(license.ActivationKey);
            // CheckKeys then resolves the key again through GetLicense, building a new wrapper if
            // the release removed the old one.
            CheckKeys(activationKey, string.Empty);

            _isSilentLicenseHandling = false;
        }

        private ILicenseObjectWrapper GetLicense(string activationKey, string computerKey = null,
            string computerId = null)
        {
            // Returns the cached wrapper for the key if there is one. Otherwise it builds a new
            // one that the caller must cache. A computer key or id is applied only to a newly
            // built wrapper, and only when it is non-null.
            var license = _licences.FirstOrDefault(l => l.ActivationKey.ActivationKeyEquals(activationKey));
            if (license == null)
            {
                license = LicenseFactory.CreateLicenseObjectWrapper(_licenseLogger, _licenseBlob, activationKey);
                if (computerKey != null)
                    license.ComputerKey = computerKey;
                if (computerId != null)
                    license.ComputerId = computerId;
            }
            return license;
        }
    }
}
