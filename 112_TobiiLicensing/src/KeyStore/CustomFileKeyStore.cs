using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Tobii.Licensing.KeyStore.Serializable;
using Tobii.Licensing.Logic;

namespace Tobii.Licensing.KeyStore
{
    /// <summary>
    /// Implementation that stores keys in files of our own, one file per activation key in the given folder.
    /// </summary>
    internal class CustomFileKeyStore : IKeyStore
    {
        private const string FileExtension = ".key";

        private readonly ILicenseLogger _logger;
        private readonly string _folder;
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(SerializableKeyStoreVersion0));

        internal CustomFileKeyStore(ILicenseLogger logger, string folder)
        {
            _logger = logger;
            _folder = folder;
        }

        /// <summary>
        /// Stores licenses. 
        /// Ignores duplicate license keys that differ in computer key or computer id.
        /// Overwrites existing computer keys for the same tuple of activation key and computer id.
        /// </summary>
        public void StoreKeys(string activationKey, string computerKey, string computerId)
        {
            _logger?.Info(string.Format(CultureInfo.InvariantCulture, "Storing license for activation key '{0}' into '{1}'...", activationKey, _folder));

            var stored = ReadAll().FirstOrDefault(k => k.Value.ActivationKey.ActivationKeyEquals(activationKey));
            if (stored.Value != null && stored.Value.ComputerId != computerId)
            {
                _logger?.Info("The activation key is already stored for another computer id, ignoring.");
                return;
            }

            Directory.CreateDirectory(_folder);
            using (var stream = File.Create(stored.Key ?? GetFilePath(activationKey)))
            {
                _serializer.Serialize(stream, new SerializableKeyStoreVersion0 { ActivationKey = activationKey, ComputerKey = computerKey, ComputerId = computerId });
            }
        }

        /// <summary>
        /// Read keys.
        /// </summary>
        /// <returns>True if any key was read.</returns>
        public bool ReadKeys(out Key[] keys)
        {
            _logger?.Info(string.Format(CultureInfo.InvariantCulture, "Reading license keys from '{0}'...", _folder));

            keys = ReadAll().Select(k => new Key { ActivationKey = k.Value.ActivationKey, ComputerKey = k.Value.ComputerKey, ComputerId = k.Value.ComputerId }).ToArray();
            return keys.Length > 0;
        }

        /// <summary>
        /// Deletes all stored keys.
        /// </summary>
        public void DeleteKeys()
        {
            _logger?.Info(string.Format(CultureInfo.InvariantCulture, "Deleting all license keys in '{0}'.", _folder));

            foreach (var stored in ReadAll())
            {
                File.Delete(stored.Key);
            }
        }

        /// <summary>
        /// Deletes the keys stored for the activation key and computer id.
        /// </summary>
        public void DeleteKey(string activationKey, string computerKey, string computerId)
        {
            _logger?.Info(string.Format(CultureInfo.InvariantCulture, "Deleting from '{0}', activation key: '{1}', computer id: '{2}'.", _folder, activationKey, computerId));

            foreach (var stored in ReadAll().Where(k => k.Value.ActivationKey.ActivationKeyEquals(activationKey) && k.Value.ComputerId == computerId))
            {
                File.Delete(stored.Key);
            }
        }

        private string GetFilePath(string activationKey)
        {
            return Path.Combine(_folder, new string(activationKey.Where(char.IsLetterOrDigit).ToArray()) + FileExtension);
        }

        /// <summary>
        /// The readable key files of the folder, by path; unreadable files are logged and skipped.
        /// </summary>
        private IEnumerable<KeyValuePair<string, SerializableKeyStoreVersion0>> ReadAll()
        {
            var result = new List<KeyValuePair<string, SerializableKeyStoreVersion0>>();
            if (!Directory.Exists(_folder))
            {
                return result;
            }

            foreach (var path in Directory.GetFiles(_folder, "*" + FileExtension))
            {
                try
                {
                    using (var stream = File.OpenRead(path))
                    {
                        result.Add(new KeyValuePair<string, SerializableKeyStoreVersion0>(path, (SerializableKeyStoreVersion0)_serializer.Deserialize(stream)));
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
                {
                    _logger?.Warning(string.Format(CultureInfo.InvariantCulture, "Could not read license key file '{0}': {1}", path, ex.Message));
                }
            }

            return result;
        }
    }
}
