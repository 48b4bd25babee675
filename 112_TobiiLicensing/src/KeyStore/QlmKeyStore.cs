using System;
using System.Globalization;
using QlmLicenseLib;

namespace Tobii.Licensing.KeyStore
{
    /// <summary>
    /// Implementation that stores keys in Qlm.
    /// </summary>
    internal class QlmKeyStore : IKeyStore
    {
        private readonly ILicenseLogger _logger;
        /// <summary>
        /// Qlm holds one activation/computer key pair, so this store keeps at most one license.
        /// </summary>
        private readonly QlmLicense _license;
        /// <summary>
        /// Qlm does not persist a computer id; this value is stamped on every key read back.
        /// </summary>
        private readonly string _computerId;

        internal QlmKeyStore(ILicenseLogger logger, QlmLicense license, string computerId)
        {
            _logger = logger;
            _license = license;
            _computerId = computerId;
        }

        /// <summary>
        /// Stores keys. 
        /// </summary>
        /// <param name="activationKey">The activation key.</param>
        /// <param name="computerKey">The computer key.</param>
        /// <param name="computerId">(Unused by this keystore)</param>
        public void StoreKeys(string activationKey, string computerKey, string computerId)
        {
            _logger.Info(String.Format(CultureInfo.InvariantCulture, "Storing license for activation key '{0}' into the Qlm key store...", activationKey));

            // The computerId argument is dropped here; reads return _computerId instead.
            _license.StoreKeys(activationKey, computerKey);
        }

        /// <summary>
        /// Read keys.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <returns>True if read was successful.</returns>
        public bool ReadKeys(out Key[] keys)
        {
            _logger.Info("Reading license keys from the QLM key store...");

            // Initialized because the Qlm call takes them by ref; they keep these values when no
            // keys exist.
            var activationKey = String.Empty;
            var computerKey = String.Empty;
            var success = _license.ReadKeys(ref activationKey, ref computerKey);
            if (success)
            {
                keys = new[] { new Key { ActivationKey = activationKey, ComputerKey = computerKey, ComputerId = _computerId } };
            }
            else
            {
                _logger.Info("Failed to read license keys from QLM key store!");
                // An empty array rather than null on failure, so callers can iterate without a
                // null check.
                keys = new Key[0];
            }

            return success;
        }

        /// <summary>
        /// Deletes all stored keys.
        /// </summary>
        public void DeleteKeys()
        {
            _logger.Info("Deleting Activation keys from the QlmKeyStore.");
            _license.DeleteKeys();
        }

        /// <summary>
        /// Deletes specific keys.
        /// </summary>
        /// <param name="activationKey">The activation key (unused by this implementation).</param>
        /// <param name="computerKey">The computer key (unused by this implementation).</param>
        /// <param name="computerId">The computer id (unused by this implementation).</param>
        public void DeleteKey(string activationKey, string computerKey, string computerId)
        {
            _logger.Info(String.Format(CultureInfo.InvariantCulture, "Deleting from the QlmKeyStore, activation key: '{0}', computer key: '{1}', computer id: '{2}'.", activationKey, computerKey, computerId));
            // Qlm cannot remove a single pair, so every stored key is cleared regardless of the
            // arguments.
            _license.DeleteKeys();
        }
    }
}
