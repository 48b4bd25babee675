namespace ZalreRia.SharedComponents.Licensing
{
    using System.Linq;
    using Tobii.Licensing;

    /// <summary>
    /// The Windows Control trial: a time-limited (demo) licence of the product that the licence
    /// library's licence service grants once per computer. It can be activated while no licence key of
    /// the product is stored on the computer.
    /// </summary>
    public class WindowsControlTrialLicense
    {
        private const LicenseValidStatus Faults = LicenseValidStatus.KeyInvalid | LicenseValidStatus.KeyProductInvalid
            | LicenseValidStatus.KeyVersionInvalid | LicenseValidStatus.KeyExpired | LicenseValidStatus.KeyTampered
            | LicenseValidStatus.KeyMachineInvalid | LicenseValidStatus.KeyNeedsActivation | LicenseValidStatus.KeyExceededAllowedInstances;

        public bool IsActivatable
        {
            get
            {
                using (var license = CreateLicense())
                {
                    var keys = license.ReadLicenseKeysFromDisk();
                    return keys == null || keys.Length == 0;
                }
            }
        }

        /// <summary>
        /// True while a stored key of the product is a trial that the licence library validates
        /// without fault.
        /// </summary>
        public static bool IsTrialActive
        {
            get
            {
                using (var license = CreateLicense())
                {
                    return (license.ReadLicenseKeysFromDisk() ?? new Tobii.Licensing.KeyStore.Key[0]).Any(key =>
                    {
                        license.ValidateLicense(key.ComputerKey);
                        var status = license.GetStatus();
                        return (status & LicenseValidStatus.KeyDemo) != 0 && (status & Faults) == 0;
                    });
                }
            }
        }

        /// <summary>
        /// Asks the licence service for the trial and stores its keys; false when the service refuses.
        /// </summary>
        public bool Activate()
        {
            using (var license = CreateLicense())
            {
                var response = license.ParseResponse(license.Activate().Message);
                if (response.Success != true)
                {
                    return false;
                }

                license.StoreKeys(response.ActivationKey, response.ComputerKey);
                return true;
            }
        }

        private static ILicenseObjectWrapper CreateLicense()
        {
            return LicenseFactory.CreateLicenseObjectWrapper(new LicenseLogger(), LicenseBlobFactory.Create(QlmLicenseProduct.WindowsControl));
        }
    }
}
