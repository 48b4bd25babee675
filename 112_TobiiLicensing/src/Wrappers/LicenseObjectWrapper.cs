namespace Tobii.Licensing.Wrappers
{
    using System;
    using System.IO;
    using KeyStore;
    using Logic;
    using Tobii.Licensing.Utilities.Keyboard;

    using QlmLicenseLib;

    using Environment = System.Environment;
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Wraps one QlmLicense defined from a LicenseBlob and owns it, so disposing the wrapper
    /// disposes it. Server calls go to DefaultWebServiceUrl, and local key persistence goes through
    /// the key store chosen in the constructor.
    /// </summary>
    internal class LicenseObjectWrapper : DisposableBase, ILicenseObjectWrapper
    {
        /// <summary>
        /// Max time allowed for an operation for a list of actions
        /// </summary>
        /// <remarks>
        /// We operate with 15s max for everything since we don't want to wait more
        /// than 10s for a license operation to finish. There may be more operations
        /// running after each other for licensing and the user should at most be
        /// blocked for 10-15s for a license task. 
        /// </remarks>
        private const double MaxOperationTimeMs = 15000;

        /// <summary>
        /// The test server url
        /// </summary>
        private const string WebServiceTest = "https://qlm-test.example/qlm/qlmservice.asmx";

        /// <summary>
        /// The default communication key for the test server. NOTE! Be careful with testing in the live environment!
        /// </summary>
        private const string CommunicationKeyTest = "{TEST-COMMUNICATION-KEY}";

        /// <summary>
        /// The live server url
        /// </summary>
        private const string WebServiceLive = "https://qlm-live.example/qlmservice.asmx";

        /// <summary>
        /// The default communication key for the live server.
        /// </summary>
        private const string CommunicationKeyLive = "{LIVE-COMMUNICATION-KEY}";

        #region Members

        /// <summary>
        /// Holds the license object
        /// </summary>
        private readonly QlmLicense _license;

        /// <summary>
        /// The license blob
        /// </summary>
        private readonly LicenseBlob _licenseBlob;

        /// <summary>
        /// The key store used for storing/loading license keys
        /// </summary>
        private readonly IKeyStore _keyStore;

        /// <summary>
        /// The license logger
        /// </summary>
        private readonly ILicenseLogger _licenseLogger;

        #endregion

        #region ConstructorAndDestructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseObjectWrapper" /> class.
        /// </summary>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <param name="licenseBlob">
        /// The license blob.
        /// </param>
        /// <param name="activationKey">
        /// The activation Key.
        /// </param>
        /// <param name="computerId">
        /// The computer id.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the product could not be defined
        /// </exception>
        public LicenseObjectWrapper(ILicenseLogger logger, LicenseBlob licenseBlob, string activationKey, string computerId)
        {
            // The logger may be null; every direct log call in this class is guarded or
            // null-conditional.
            if (!licenseBlob.Live && logger != null)
            {
                logger.Warning("Test server still targets old Tobii URL, might not work!");
            }

            this._licenseBlob = licenseBlob;
            this._licenseLogger = logger;
            this.ActivationKey = activationKey;
            this.ComputerId = computerId;
            this._license = new QlmLicense();
            // Keep this before DefineProduct so the setting is already in place when the product
            // is defined.
            this._license.EnableMultibyte = true;

            // If DefineProduct returns false, construction ends with InvalidOperationException and
            // no key store is created.
            var defined = this._license.DefineProduct(
                licenseBlob.ProductId,
                licenseBlob.ProductName,
                licenseBlob.Major,
                licenseBlob.Minor,
                licenseBlob.EncryptionKey,
                licenseBlob.PersistenceKey);

            // PublicKey, the key store and the server settings are applied only after the product
            // is defined. Below, an empty EncryptionKey or Vendor counts as absent and falls back
            // to the built-in key or URL chosen by Live.
            if (defined)
            {
                this._license.PublicKey = licenseBlob.PublicKey;

                if (this._licenseBlob.StorageStrategy == StorageStrategy.TobiiFile)
                {
                    // The custom file store and a QLM-backed store are combined in a
                    // MigratingKeyStore, custom file store first. The file path differs for test
                    // and live blobs, so their keys stay apart.
                    this._keyStore = new MigratingKeyStore(new CustomFileKeyStore(logger, GenerateCustomKeyStorePath(this._licenseBlob)), new QlmKeyStore(logger, this._license, computerId));
                    this._license.StoreKeysLocation = EStoreKeysTo.eqlmStoreInSpecificFile;
                }
                else
                {
                    this._keyStore = new QlmKeyStore(logger, this._license, computerId);
                    // QlmFile stores keys as global values; every other strategy uses a specific
                    // file.
                    this._license.StoreKeysLocation = this._licenseBlob.StorageStrategy == StorageStrategy.QlmFile ? EStoreKeysTo.eqlmStoreAsGlobalValues : EStoreKeysTo.eqlmStoreInSpecificFile;
                }

                // Either use supplied key or the well-known default key
                // This is used for encrypting communication between app and QLM server
                this._license.CommunicationEncryptionKey = !string.IsNullOrEmpty(this._licenseBlob.EncryptionKey)
                    ? this._licenseBlob.EncryptionKey
                    : this._licenseBlob.Live
                        ? CommunicationKeyLive
                        : CommunicationKeyTest;

                // Either use supplied web service URL or the well-known Tobii QLM untill ned to be supplied explicitly in the package
                this._license.DefaultWebServiceUrl = !string.IsNullOrEmpty(this._licenseBlob.Vendor)
                    ? this._licenseBlob.Vendor
                    : this._licenseBlob.Live
                        ? WebServiceLive
                        : WebServiceTest;

                // Logging is just for debugging purposes.

                if (this._licenseBlob.EncryptionKey != null)
                {
                    this._licenseLogger?.Debug("LicenseObjectWrapper: _licenseBlob.EncryptionKey is not NULL so using the supplied key");
                }
                else
                {
                    if (this._licenseBlob.Live)
                    {
                        this._licenseLogger?.Debug("LicenseObjectWrapper: _licenseBlob.EncryptionKey is NULL and _licenseBlob.Live is true so using \"" + this._license.CommunicationEncryptionKey.Substring(0, 5) + "...\"");
                    }
                    else
                    {
                        this._licenseLogger?.Debug("LicenseObjectWrapper: _licenseBlob.EncryptionKey is NULL and _licenseBlob.Live is false so using \"" + this._license.CommunicationEncryptionKey.Substring(0, 5) + "...\"");
                    }
                }

                if (this._licenseBlob.Vendor != null)
                {
                    this._licenseLogger?.Debug("LicenseObjectWrapper: _licenseBlob.Vendor is not NULL so using \"" + this._license.DefaultWebServiceUrl + "\"");
                }
                else
                {
                    if (this._licenseBlob.Live)
                    {
                        this._licenseLogger?.Debug("LicenseObjectWrapper: _licenseBlob.Vendor is NULL and _licenseBlob.Live is true so using \"" + this._license.DefaultWebServiceUrl + "\"");
                    }
                    else
                    {
                        this._licenseLogger?.Debug("LicenseObjectWrapper: _licenseBlob.Vendor is NULL and _licenseBlob.Live is false so using \"" + this._license.DefaultWebServiceUrl + "\"");
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Could not define license product!");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the activation key.
        /// </summary>
        public string ActivationKey { get; private set; }

        #endregion

        #region ILicenseObjectWrapper Members

        /// <summary>
        /// Gets or sets the computer key.
        /// </summary>
        public string ComputerKey { get; set; }

        /// <summary>
        /// Computer id of the computer license is running on.
        /// </summary>
        public string ComputerId { get; set; }

        /// <summary>
        /// Gets the license blob.
        /// </summary>
        public LicenseBlob LicenseBlob
        {
            get
            {
                return this._licenseBlob;
            }
        }

        /// <summary>
        /// Gets the expiry date.
        /// </summary>
        public DateTime ExpiryDate
        {
            get
            {
                return this._license.ExpiryDate;
            }
        }

        /// <summary>
        /// Gets the days left.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                return this._license.DaysLeft;
            }
        }

        /// <summary>
        /// Gets the features.
        /// </summary>
        public int[] Features
        {
            get
            {
                // The monitor only logs a warning once MaxOperationTimeMs (15 000 ms) has passed;
                // it never aborts the call, so a hung call still blocks the caller. Each call gets
                // its own timer, so three calls in a row can each run 15 s before any warning.
                using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
                {
                    return this._license.GetFeatures();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether evaluation per user.
        /// </summary>
        public bool EvaluationPerUser
        {
            get
            {
                return this._license.EvaluationPerUser;
            }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <returns>
        /// The <see cref="LicenseValidStatus" />.
        /// </returns>
        public LicenseValidStatus GetStatus()
        {
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                return (LicenseValidStatus)this._license.GetStatus();
            }
        }

        /// <summary>
        /// Releases this instance.
        /// </summary>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData ReleaseLicense()
        {
            // Defaults to online, so local keys are removed only when the server confirms the
            // release.
            return this.ReleaseLicense(false);
        }

        /// <summary>
        /// Releases this instance.
        /// </summary>
        /// <param name="isOffline">Indicates whether or not we're using online licensing</param>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData ReleaseLicense(bool isOffline)
        {
            string message;

            // ReSharper disable once HeuristicUnreachableCode
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                this._license.ReleaseLicense(
                    this._license.DefaultWebServiceUrl,
                    this.ActivationKey,
                    this.ComputerId,
                    this.ComputerKey,
                    out message);
            }

            // ParseResponse always sets Success, so HasValue holds below.
            var result = this.ParseResponse(message);

            // ReSharper disable once PossibleInvalidOperationException
            if ((result.Success.HasValue && result.Success.Value) || isOffline)
            {
                // Offline, the local keys are deleted whatever the server replied; online, a
                // failed release keeps them.
                this._keyStore.DeleteKey(this.ActivationKey, this.ComputerKey, this.ComputerId);
            }

            return result;
        }

        /// <summary>
        /// Stores this instance.
        /// </summary>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData Store()
        {
            // Uses the current ActivationKey and ComputerKey; ComputerKey is null until it is set.
            return this.StoreKeys(this.ActivationKey, this.ComputerKey);
        }

        /// <summary>
        /// Stores the keys.
        /// </summary>
        /// <param name="activationKey">The activation key. </param>
        /// <param name="computerKey">The computer key. </param>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData StoreKeys(string activationKey, string computerKey)
        {
            this._keyStore.StoreKeys(activationKey, computerKey, this.ComputerId);
            // ComputerId doubles as the computer name. Success and Message stay null, because
            // storing reports no status.
            return GenerateReturnData(activationKey, computerKey, this.ComputerId, this.ComputerId);
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData Activate()
        {
            return this.ActivateLicense(this.ActivationKey);
        }

        /// <summary>
        /// Activates the license.
        /// </summary>
        /// <param name="activationKey">The activation key. </param>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData ActivateLicense(string activationKey)
        {
            string message;

            // ReSharper disable once HeuristicUnreachableCode
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                // ComputerId is passed as both computer id and computer name. _licenseBlob.Vendor
                // goes in as the vendor argument, the same string that serves as the web service
                // URL when it is non-empty.
                this._license.ActivateLicenseEx(
                    this._license.DefaultWebServiceUrl,
                    activationKey,
                    this.ComputerId,
                    this.ComputerId,
                    this._license.Version,
                    string.Empty,
                    this._licenseBlob.Vendor,
                    out message);
            }

            // The server message is returned without ParseResponse, so Success stays null and
            // callers read the outcome from Message.
            return GenerateReturnData(activationKey, null, this.ComputerId, this.ComputerId, null, null, message);
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData Validate()
        {
            return this.ValidateLicense(this.ComputerKey);
        }

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <param name="computerKey">The computer key. </param>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData ValidateLicense(string computerKey)
        {
            // Version is saved here and written back after the call, so ValidateLicenseEx cannot
            // leave a changed Version for later calls that pass _license.Version, such as
            // ActivateLicense and IsIllegalComputer.
            var version = this._license.Version;
            string message;
            
            // ReSharper disable once HeuristicUnreachableCode
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                message = this._license.ValidateLicenseEx(computerKey, this.ComputerId);
            }

            this._license.Version = version;
            // No activation key is returned, and Success stays null; the outcome is in Message.
            return GenerateReturnData(null, computerKey, this.ComputerId, this.ComputerId, null, null, message);
        }

        /// <summary>
        /// Determines whether this instance is revoked.
        /// </summary>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData IsRevoked()
        {
            return this.IsLicenseKeyRevoked(this.ActivationKey);
        }

        /// <summary>
        /// Determines whether [is license key revoked] [the specified activation key].
        /// </summary>
        /// <param name="activationKey"> The activation key. </param>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData IsLicenseKeyRevoked(string activationKey)
        {
            bool result;
            
            // ReSharper disable once HeuristicUnreachableCode
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                result = this._license.IsLicenseKeyRevoked(this._license.DefaultWebServiceUrl, activationKey);
            }

            // Success carries the revocation flag: true means the key is revoked, not that the
            // request succeeded.
            return GenerateReturnData(activationKey, null, null, null, null, null, null, result);
        }

        /// <summary>
        /// Determines whether this instance is illegal computer.
        /// </summary>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData IsIllegalComputer()
        {
            return this.IsIllegalComputer(this.ActivationKey, this.ComputerKey);
        }

        /// <summary>
        /// Determines whether [is illegal computer] [the specified license key id].
        /// </summary>
        /// <param name="activationKey">The license key id. </param>
        /// <param name="computerKey">The computer key. </param>
        /// <returns>
        /// The <see cref="LicenseReturnData" />.
        /// </returns>
        public LicenseReturnData IsIllegalComputer(string activationKey, string computerKey)
        {
            string message;
            bool result;

            // ReSharper disable once HeuristicUnreachableCode
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                result = this._license.IsIllegalComputer(
                this._license.DefaultWebServiceUrl, activationKey, computerKey, this.ComputerId, this.ComputerId, this._license.Version, out message);
            }

            // Success true means the server flagged this computer as illegal.
            return GenerateReturnData(activationKey, computerKey, this.ComputerId, this.ComputerId, null, null, message, result);
        }

        /// <summary>
        /// Gets the maintenance renewal date.
        /// </summary>
        /// <param name="activationKey">The activation key. </param>
        /// <returns>
        /// DateTime with premium maintenance renewal date
        /// </returns>
        public DateTime GetMaintenanceRenewalDate(string activationKey)
        {
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                return this._license.GetMaintenancePlanRenewalDate(this._license.DefaultWebServiceUrl, activationKey);
            }
        }

        /// <summary>
        /// Get the release date for a product or the newest version of a product
        /// </summary>
        /// <param name="productName">
        /// Name of the product
        /// </param>
        /// <param name="productId">
        /// Product Id of the product
        /// </param>
        /// <param name="versionMajor">
        /// Product's Major Version
        /// </param>
        /// <param name="versionMinor">
        /// Product's Minor Version, set to 255 to get last Minor.
        /// </param>
        /// <returns>
        /// DateTime the product's release date, if not found, returns DateTime.MaxValue.
        /// </returns>
        public DateTime GetProductReleaseDate(string productName, int productId, int versionMajor, int versionMinor)
        {
            IQlmProductInfo productInfo;
            
            // ReSharper disable once HeuristicUnreachableCode
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                productInfo = this._license.GetProductInfo(this._license.DefaultWebServiceUrl, productName, productId, versionMajor, versionMinor);
            }

            // A null product info yields DateTime.MaxValue, so a missing product compares as later
            // than any real release date.
            return productInfo?.ReleaseDate ?? DateTime.MaxValue;
        }

        /// <summary>
        /// Reads the license keys from disk.
        /// </summary>
        /// <returns>
        /// The <see cref="Key" />.
        /// </returns>
        public Key[] ReadLicenseKeysFromDisk()
        {
            // The return value of ReadKeys is not checked; the result is whatever the store writes
            // to keys.
            this._keyStore.ReadKeys(out var keys);
            return keys;
        }

        /// <summary>
        /// Determines whether [is feature enabled] [the specified feature set].
        /// </summary>
        /// <param name="featureSet">The feature set. </param>
        /// <param name="featureId">The feature id. </param>
        /// <returns>True if feature is enabled</returns>
        public LicenseReturnData IsFeatureEnabled(int featureSet, int featureId)
        {
            bool result;
            
            // ReSharper disable once HeuristicUnreachableCode
            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                result = this._license.IsFeatureEnabledEx(featureSet, featureId);
            }

            // Success holds whether the feature is enabled; every other field is null.
            return GenerateReturnData(null, null, null, null, null, null, null, result);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposeManaged">
        /// True to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Runs only on the Dispose() path. The finalizer leaves _license alone, because it
                // may already have been finalized.
                this._license.Dispose();
            }

            base.Dispose(disposeManaged);
        }

        #endregion

        /// <summary>
        /// Parse a an xml string returned by the license server and generate output.
        /// </summary>
        /// <param name="xml">XML string to be parsed.</param>
        /// <returns>The <see cref="LicenseReturnData"/>.</returns>
        public LicenseReturnData ParseResponse(string xml)
        {
            // Turns a server XML reply into LicenseReturnData. Success is always set, never null:
            // it is true only for eqlmSuccess, and Message then holds InfoMessage instead of
            // ErrorMessage.
            ILicenseInfo licenseInfo = new LicenseInfo();
            var returnInfo = string.Empty;

            using (new LicenseOperationMonitor(MaxOperationTimeMs, this._licenseLogger))
            {
                this._license.ParseResults(xml, ref licenseInfo, ref returnInfo);
            }

            bool success = licenseInfo.Status == ReturnStatus.eqlmSuccess;
            string message = success ? licenseInfo.InfoMessage : licenseInfo.ErrorMessage;
            // Unlike the other results, computer id and name come from the server's registration
            // record rather than this.ComputerId.
            return GenerateReturnData(licenseInfo.ActivationKey, licenseInfo.ComputerKey, licenseInfo.RegisteredComputerID, licenseInfo.RegisteredComputerName, null, null, message, success);
        }
        #region Private Methods

        /// <summary>
        /// Generate license return data
        /// </summary>
        /// <param name="activationKey">Activation key</param>
        /// <param name="computerKey">Computer key</param>
        /// <param name="computerId">Computer id</param>
        /// <param name="computerName">Computer name</param>
        /// <param name="daysLeft">Days left on license</param>
        /// <param name="expireDate">License expiration date</param>
        /// <param name="message">Result message</param>
        /// <param name="success">Indiates if command was successful</param>
        /// <returns>License return data with supplied values</returns>
        private static LicenseReturnData GenerateReturnData(
            string activationKey,
            string computerKey,
            string computerId,
            string computerName,
            int? daysLeft = null,
            DateTime? expireDate = null,
            string message = null,
            bool? success = null)
        {
            // Values not supplied stay null and mean "not reported". Every call in this class
            // passes null for DaysLeft and ExpireDate.
            return new LicenseReturnData
            {
                ActivationKey = activationKey,
                ComputerKey = computerKey,
                ComputerId = computerId,
                ComputerName = computerName,
                DaysLeft = daysLeft,
                ExpireDate = expireDate,
                Message = message,
                Success = success
            };
        }

        /// <summary>
        /// Generate path for where keys are stored locally
        /// </summary>
        /// <param name="licenseBlob">Licence info</param>
        /// <returns>Path to folder where custom key file has been stored</returns>
        private static string GenerateCustomKeyStorePath(LicenseBlob licenseBlob)
        {
            // Generate test folder to avoid interfering with production keys
            var productName = licenseBlob.ProductName;
            
            // Test blobs get their own folder so test keys never overwrite production keys. For
            // example, product "Viewer" live ends in ...\Viewer and test ends in ...\Viewer Test.
            if (!licenseBlob.Live)
            {
                productName += " Test";
            }

            // CommonApplicationData is machine-wide, so keys stored here are shared by all users
            // of the computer.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii Peltemex", "Tobii.Licensing", productName);
        }
        #endregion
    }
}
