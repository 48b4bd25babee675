namespace Tobii.Licensing
{
    using System;
    using Logic;
    using Wrappers;

    /// <summary>
    /// Static license factory class.
    /// </summary>
    public static class LicenseFactory
    {
        /// <summary>
        /// Static constructor.
        /// </summary>
        static LicenseFactory()
        {  
            // The default provider is set once; callers may replace it before creating wrappers.
            ComputerIdProvider = new DefaultComputerIdProvider();
        }
        
        /// <summary>
        /// Gets or sets the ComputerId provider.
        /// </summary>
        public static IComputerIdProvider ComputerIdProvider { get; set; }
        
        /// <summary>
        /// Creates the license object wrapper.
        /// </summary>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <param name="blob">
        /// The blob.
        /// </param>
        /// <returns>
        /// The <see cref="ILicenseObjectWrapper"/>.
        /// </returns>
        public static ILicenseObjectWrapper CreateLicenseObjectWrapper(ILicenseLogger logger, LicenseBlob blob)
        {
            // ActivationKey has no public setter, so wrappers from this overload keep an empty
            // key. Activate, IsRevoked and the release methods then send an empty key; use the
            // overloads that take a key.
            return CreateLicenseObjectWrapper(logger, blob, string.Empty);
        }

        /// <summary>
        /// Creates the license object wrapper.
        /// </summary>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <param name="blob">
        /// The blob.
        /// </param>
        /// <param name="activationKey">
        /// The activationKey.
        /// </param>
        /// <returns>
        /// The <see cref="ILicenseObjectWrapper"/>.
        /// </returns>
        public static ILicenseObjectWrapper CreateLicenseObjectWrapper(
            ILicenseLogger logger, LicenseBlob blob, string activationKey)
        {
            if (blob == null)
            {
                throw new ArgumentNullException("blob");
            }

            // ComputerId is read once here, so replacing the provider later does not change
            // wrappers that already exist.
            return new LicenseObjectWrapper(logger, blob, activationKey, ComputerIdProvider.ComputerId);
        }

        /// <summary>
        /// Creates the license validator.
        /// </summary>
        /// <param name="licenseObject">
        /// The license object.
        /// </param>
        /// <param name="licenseLogger">
        /// The license logger.
        /// </param>
        /// <returns>
        /// The <see cref="ILicenseValidator"/>.
        /// </returns>
        public static ILicenseValidator CreateLicenseValidator(ILicenseObjectWrapper licenseObject, ILicenseLogger licenseLogger)
        {
            if (licenseObject == null)
            {
                throw new ArgumentNullException("licenseObject");
            }

            return new LicenseValidator(licenseObject, licenseLogger);
        }

        /// <summary>
        /// Creates the license validator.
        /// </summary>
        /// <param name="licenseLogger">
        /// The license logger.
        /// </param>
        /// <param name="licenseBlob">
        /// The license blob.
        /// </param>
        /// <returns>
        /// The <see cref="ILicenseValidator"/>.
        /// </returns>
        public static ILicenseValidator CreateLicenseValidator(ILicenseLogger licenseLogger, LicenseBlob licenseBlob)
        {
            return new LicenseValidator(licenseBlob, licenseLogger);
        }
    }
}
