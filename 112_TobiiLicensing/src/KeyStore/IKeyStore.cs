namespace Tobii.Licensing.KeyStore
{
    /// <summary>
    /// A simple strategy pattern for dealing with a variety of persistence formats and methods.
    /// </summary>
    public interface IKeyStore
    {
        /// <summary>
        /// Stores licenses. 
        /// Ignores duplicate license keys that differ in computer key or computer id.
        /// Overwrites existing computer keys for the same tuple of activation key and computer id.
        /// </summary>
        /// <param name="activationKey">The activation key.</param>
        /// <param name="computerKey">The computer key.</param>
        /// <param name="computerId">The computer id.</param>
        void StoreKeys(string activationKey, string computerKey, string computerId);

        /// <summary>
        /// Read keys. 
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <returns>True if read was successful.</returns>
        bool ReadKeys(out Key[] keys);

        /// <summary>
        /// Deletes all stored keys.
        /// </summary>
        void DeleteKeys();

        /// <summary>
        /// Deletes specific keys.
        /// </summary>
        /// <param name="activationKey">license activation key</param>
        /// <param name="computerKey">The computer key.</param>
        /// <param name="computerId">The computer id.</param>
        void DeleteKey(string activationKey, string computerKey, string computerId);
    }
}
