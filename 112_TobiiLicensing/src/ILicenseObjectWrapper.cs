using System;
using Tobii.Licensing.KeyStore;

namespace Tobii.Licensing
{
    /// <summary>
    /// Contains functions exposing Qlm functionality. 
    /// </summary>
    public interface ILicenseObjectWrapper : IDisposable
    {
        /// <summary>
        /// Gets the license activation key.
        /// </summary>
        /// <value>
        /// The license activation key.
        /// </value>
        string ActivationKey { get; }

        /// <summary>
        /// Gets or sets the license computer key. Generated after a license is activated.
        /// </summary>
        /// <value>
        /// The license computer key.
        /// </value>
        string ComputerKey { get; set; }

        /// <summary>
        /// Gets or sets the license computer id. 
        /// </summary>
        /// <value>
        /// The license computer id.
        /// </value>
        string ComputerId { get; set; }

        /// <summary>
        /// Gets the license blob.
        /// </summary>
        /// <value>
        /// The license blob.
        /// </value>
        LicenseBlob LicenseBlob { get; }

        /// <summary>
        /// Gets the license expire date.
        /// </summary>
        /// <value>
        /// The expire date.
        /// </value>
        DateTime ExpiryDate { get; }

        /// <summary>
        /// Gets the license days left.
        /// </summary>
        /// <value>
        /// The license days left.
        /// </value>
        int DaysLeft { get; }

        /// <summary>
        /// Gets the supported license product feature ids (Lowest level of control).
        /// </summary>
        /// <value>
        /// Array of feature ids as ints.
        /// </value>
        int[] Features { get; }

        /// <summary>
        /// Gets the license evaluation per user.
        /// </summary>
        /// <value>
        /// Evaluation per user.
        /// </value>
        bool EvaluationPerUser { get; }

        /// <summary>
        /// Status values are flags and may be combined, so test bits rather than compare for
        /// equality.
        /// </summary>
        LicenseValidStatus GetStatus();

        LicenseReturnData ReleaseLicense();
        /// <summary>
        /// isOffline requests deactivation without contacting the server.
        /// </summary>
        LicenseReturnData ReleaseLicense(bool isOffline);

        LicenseReturnData Store();
        /// <summary>
        /// Persists the given pair; Store presumably uses the wrapper's own keys.
        /// </summary>
        LicenseReturnData StoreKeys(string activationKey, string computerKey);

        LicenseReturnData Activate();
        /// <summary>
        /// Activation produces the computer key later exposed through ComputerKey.
        /// </summary>
        LicenseReturnData ActivateLicense(string activationKey);

        /// <summary>
        /// Validates the specified license. (Online)
        /// </summary>
        /// <returns>License Return Data structure.</returns>
        LicenseReturnData Validate();

        /// <summary>
        /// Validates the specified license. (Online)
        /// </summary>
        /// <returns>License Return Data structure.</returns>
        LicenseReturnData ValidateLicense(string computerKey);

        LicenseReturnData IsRevoked();
        LicenseReturnData IsLicenseKeyRevoked(string activationKey);

        LicenseReturnData IsIllegalComputer();
        /// <summary>
        /// Overload checks a given pair instead of this wrapper's own keys.
        /// </summary>
        LicenseReturnData IsIllegalComputer(string activationKey, string computerKey);

        /// <summary>
        /// Gets the maintenance renewal date.
        /// </summary>
        /// <param name="activationKey">The activation key.</param>
        DateTime GetMaintenanceRenewalDate(string activationKey);

        /// <summary>
        /// Release date is compared with the maintenance renewal date to decide KeyVersionInvalid.
        /// </summary>
        DateTime GetProductReleaseDate(string productName, int productId, int versionMajor, int versionMinor);

        /// <summary>
        /// Returns keys from the configured key store, possibly several licenses.
        /// </summary>
        KeyStore.Key[] ReadLicenseKeysFromDisk();

        /// <summary>
        /// Parses a server XML reply, for example one pasted in during offline activation.
        /// </summary>
        LicenseReturnData ParseResponse(string xml);
        /// <summary>
        /// featureSet is zero when feature sets are not used.
        /// </summary>
        LicenseReturnData IsFeatureEnabled(int featureSet, int featureId);

        void Dispose();
    }
}
