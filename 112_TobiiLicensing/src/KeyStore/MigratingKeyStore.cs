namespace Tobii.Licensing.KeyStore
{
    /// <summary>
    /// A key store wrapper that can migrate old to new.
    /// </summary>
    internal class MigratingKeyStore : IKeyStore
    {
        /// <summary>
        /// Target store; all writes go here only, so the old store is never extended.
        /// </summary>
        private readonly IKeyStore _keyStore;
        /// <summary>
        /// Source store; only read from and cleared, never written.
        /// </summary>
        private readonly IKeyStore _oldKeyStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="MigratingKeyStore"/> class.
        /// </summary>
        /// <param name="keyStore">The key store to migrate to.</param>
        /// <param name="oldKeyStore">The key store to migrate from.</param>
        public MigratingKeyStore(IKeyStore keyStore, IKeyStore oldKeyStore)
        {
            _keyStore = keyStore;
            _oldKeyStore = oldKeyStore;
        }

        /// <summary>
        /// Stores licenses. 
        /// Ignores duplicate license keys that differ in computer key or computer id.
        /// Overwrites existing computer keys for the same tuple of activation key and computer id.
        /// </summary>
        /// <param name="activationKey">The activation key.</param>
        /// <param name="computerKey">The computer key.</param>
        /// <param name="computerId">The computer id.</param>
        public void StoreKeys(string activationKey, string computerKey, string computerId)
        {
            // Writing only to the new store means migration happens on the next store after a
            // fallback read.
            _keyStore.StoreKeys(activationKey, computerKey, computerId);
        }

        /// <summary>
        /// Read keys. 
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <returns>True if read was successful.</returns>
        public bool ReadKeys(out Key[] keys)
        {
            // We want to read from the new store and to fall back on the old one.
            return _keyStore.ReadKeys(out keys) || _oldKeyStore.ReadKeys(out keys);
        }

        /// <summary>
        /// Deletes all stored keys.
        /// </summary>
        public void DeleteKeys()
        {
            // Both stores are cleared, otherwise a later read would fall back to keys left in the
            // old store.
            _keyStore.DeleteKeys();
            _oldKeyStore.DeleteKeys();
        }

        /// <summary>
        /// Deletes specific keys.
        /// </summary>
        /// <param name="activationKey">license activation key</param>
        /// <param name="computerKey">The computer key.</param>
        /// <param name="computerId">The computer id.</param>
        public void DeleteKey(string activationKey, string computerKey, string computerId)
        {
            // Deleted from both stores for the same reason as DeleteKeys: a leftover old entry
            // would reappear through the read fallback.
            _keyStore.DeleteKey(activationKey, computerKey, computerId);
            _oldKeyStore.DeleteKey(activationKey, computerKey, computerId);
        }
    }
}
