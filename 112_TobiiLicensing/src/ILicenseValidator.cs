namespace Tobii.Licensing
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface declaration for License Validator.
    /// </summary>
    public interface ILicenseValidator
    {
        /// <summary>
        /// Event used for notifying about license status in asynchronous calls.
        /// </summary>
        event EventHandler<LicenseStatusEventArgs> RaiseLicenseStatusEvent;

        /// <summary>
        /// Gets a list of discovered licenses.
        /// </summary>
        IList<ILicenseObjectWrapper> Licenses { get; }

        /// <summary>
        /// Checks if a license key validates online only.
        /// </summary>
        /// <param name="activationKey">License key</param>
        void CheckKey(string activationKey);

        /// <summary>
        /// Checks if activation*computer key pair validates online only.
        /// </summary>
        /// <param name="activationKey">Activation key</param>
        /// <param name="computerKey">Computer key</param>
        void CheckKeys(string activationKey, string computerKey);

        /// <summary>
        /// Checks if the feature product feature is enabled.
        /// </summary>
        /// <param name="featureSet">Product feature set number (Set zero if not used)</param>
        /// <param name="featureId">Product feature number</param>
        /// <returns>True if feature is enabled</returns>
        bool IsFeatureEnabled(int featureSet, int featureId);

        /// <summary>
        /// Validates a license key against our servers.
        /// </summary>
        /// <param name="activationKey">Activation key</param>
        void ValidateKey(string activationKey);

        /// <summary>
        /// Validates the stored license keys (4.5+ style) against our servers.
        /// </summary>
        void ValidateStoredKeys();

        /// <summary>
        /// Validates the stored license keys (4.0 style) against our servers.
        /// </summary>
        void ReadStoredKeys();

        /// <summary>
        /// Deactivates the default license key.
        /// [On success] Default license key is then removed from storage.
        /// </summary>
        void ReleaseLicense();

        /// <summary>
        /// Deactivates the default license key.
        /// [On success] Default license key is then removed from storage.
        /// </summary>
        /// <param name="isOffline">Force offline deactivation</param>
        void ReleaseLicense(bool isOffline);

        /// <summary>
        /// Deactivates the specified license key.
        /// [On success] The license key is then removed from storage.
		/// </summary>
        /// <param name="activationKey">The license key</param>
        void ReleaseLicense(string activationKey);

        /// <summary>
        /// Deactivates the specified license key.
        /// [On success] The license key is then removed from storage.
        /// </summary>
        /// <param name="activationKey">The license key</param>
        /// <param name="isOffline">Force offline deactivation</param>
        void ReleaseLicense(string activationKey, bool isOffline);

        /// <summary>
        /// Deactivates all sections.
        /// [On success] All activation keys are then removed from storage.
        /// </summary>
        void ReleaseAllLicenses(); 
		
		/// <summary>
        /// Deactivates all sections.
        /// [On success] All activation keys are then removed from storage.
        /// </summary>
        /// <param name="isOffline">Force offline deactivation</param>
        void ReleaseAllLicenses(bool isOffline);

        /// <summary>
        /// Method for disposing the LicenseValidator
        /// </summary>
        void Dispose();
    }
}
