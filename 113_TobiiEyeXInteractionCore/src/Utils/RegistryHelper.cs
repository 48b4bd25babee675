using System;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// Pairs one base hive key with a subkey path. Each operation opens and closes the subkey
    /// itself, so between calls only BaseKey is held.
    /// </summary>
    public sealed class RegistryHelper : IDisposable, IRegistryHelper
    {
        /// <summary>
        /// Creates an instance of RegistryHelper with policy values of type LocalMachine
        /// </summary>
        public RegistryHelper()
            : this(RegistryHive.LocalMachine, string.Empty)
        {
        }

        /// <summary>
        /// Creates an instance of RegistryHelper with policy values of type $(hive)
        /// </summary>
        public RegistryHelper(RegistryHive hive)
            : this(hive, string.Empty)
        {
        }

        /// <summary>
        /// Creates an instance of RegistryHelper
        /// </summary>
        /// <param name="hive">Type of policy values</param>
        /// <param name="subkey">Path to registry subkey setting values</param>
        public RegistryHelper(RegistryHive hive, string subkey)
        {
            // The path is relative to BaseKey. An empty string addresses the hive root.
            this.Subkey = subkey;

            switch (hive)
            {
                case RegistryHive.ClassesRoot:
                    this.BaseKey = Registry.ClassesRoot;
                    break;

                case RegistryHive.CurrentConfig:
                    this.BaseKey = Registry.CurrentConfig;
                    break;

                case RegistryHive.CurrentUser:
                    this.BaseKey = Registry.CurrentUser;
                    break;

                case RegistryHive.LocalMachine:
                    this.BaseKey = Registry.LocalMachine;
                    break;

                case RegistryHive.PerformanceData:
                    this.BaseKey = Registry.PerformanceData;
                    break;

                case RegistryHive.Users:
                    this.BaseKey = Registry.Users;
                    break;

                // Any other RegistryHive value ends up here.
                default:
                    throw new NotSupportedException("Unsupported registry hive");
            }
        }

        /// <summary>
        /// Creates an instance of RegistryHelper
        /// </summary>
        /// <param name="baseKey">Base registry key</param>
        /// <param name="subKey">Path to registry subkey setting values</param>
        private RegistryHelper(RegistryKey baseKey, string subKey)
        {
            this.BaseKey = baseKey;
            this.Subkey = subKey;
        }

        /// <summary>
        /// Finalization passes false, so BaseKey is closed only through Dispose or Close.
        /// </summary>
        ~RegistryHelper()
        {
            Dispose(false);
        }

        public static RegistryHelper OpenSubkeyOfCurrentUser(string subkey)
        {
            return new RegistryHelper(Registry.CurrentUser, subkey);
        }
        /// <summary>
        /// Gets or sets subkey for setting registry settings from
        /// </summary>
        public string Subkey { get; set; }

        /// <summary>
        /// Gets or sets base registry key
        /// </summary>
        public RegistryKey BaseKey { get; set; }

        /// <summary>
        /// Reads key value as a string
        /// </summary>
        /// <param name="keyName">Which key to read</param>
        /// <returns>Value of given registry key or null if the it couldn't be read</returns>
        public string ReadKey(string keyName)
        {
            return this.ReadKey<string>(keyName);
        }

        /// <summary>
        /// Reads key value of generic type
        /// </summary>
        /// <typeparam name="T">Type of value being read</typeparam>
        /// <param name="keyName">Which key to read</param>
        /// <returns>Value of given key and of given value type or null if it couldn't be read</returns>
        public T ReadKey<T>(string keyName)
        {
            // Ask the registry for the given value and return the setting or null on failure
            T value = default(T);
            RegistryKey keyContainer = this.BaseKey;
            RegistryKey key = null;

            try
            {
                // Opened read-only. A missing subkey or value leaves default(T): null for
                // reference and nullable types, zero for other value types.
                key = keyContainer.OpenSubKey(this.Subkey);

                if (key != null)
                {
                    // This is an unboxing cast, so T must match the stored kind. A DWORD needs int
                    // or int?, and a string value needs string. A mismatch throws
                    // InvalidCastException, which the catches below do not handle.
                    value = (T) key.GetValue(keyName);
                }
            }
            catch (ArgumentNullException e)
            {
                // Each listed exception is logged and the default value is returned.
                this.LogWarning("Unable to read registry key. " + e);
            }
            catch (System.IO.IOException e)
            {
                this.LogWarning("Unable to read registry key. " + e);
            }
            catch (ObjectDisposedException e)
            {
                this.LogWarning("Unable to read registry key. " + e);
            }
            catch (System.Security.SecurityException e)
            {
                this.LogWarning("Unable to read registry key. " + e);
            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Unable to read registry key. " + e);
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            return value;
        }

        /// <summary>
        /// Sets a key value
        /// </summary>
        /// <param name="keyName">Which key to write</param>
        /// <param name="value">The value to be written</param>
        /// <returns>Whether the key was written successfully</returns>
        /// <exception cref="System.ArgumentNullException">If any value is null</exception>
        public bool WriteKey(string keyName, object value)
        {
            bool result = false;
            RegistryKey keyContainer = this.BaseKey;
            RegistryKey key = null;

            try
            {
                // Opens the subkey for writing and creates the path if it is missing. Exceptions
                // propagate to the caller. false is returned only when CreateSubKey yields null.
                key = keyContainer.CreateSubKey(this.Subkey);

                if (key != null)
                {
                    key.SetValue(keyName, value);
                    result = true;
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes a specific key
        /// </summary>
        /// <param name="keyName">Key to delete</param>
        /// <returns>Whether the key was deleted successfully</returns>
        /// <exception cref="System.ArgumentNullException">If any value is null</exception>
        public bool DeleteKey(string keyName)
        {
            RegistryKey keyContainer = this.BaseKey;
            RegistryKey key = null;

            try
            {
                // Creates the subkey if it is absent, so calling this on a missing path leaves an
                // empty key behind.
                key = keyContainer.CreateSubKey(this.Subkey);

                if (key != null)
                {
                    // With false, a missing value does not throw. The method returns true whether
                    // or not anything was deleted.
                    key.DeleteValue(keyName, false);
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            return true;
        }
        public bool DeleteSubkey()
        {
            RegistryKey keyContainer = this.BaseKey;
            // With false, a missing subkey does not throw. DeleteSubKey still throws
            // InvalidOperationException when the subkey has child subkeys.
            keyContainer.DeleteSubKey(this.Subkey, false);
            
            return true;
        }

        public bool DeleteSubkeyTree()
        {
            RegistryKey keyContainer = this.BaseKey;
            RegistryKey key = null;

            try
            {
                // The subkey is created if it is absent, so DeleteSubKeyTree below always finds
                // it.
                key = keyContainer.CreateSubKey(this.Subkey);

                if (key != null)
                {
                    keyContainer.DeleteSubKeyTree(this.Subkey);
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Closes the registry helper
        /// </summary>
        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Disposes the registry helper
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True only when Subkey exists and has a direct child named subKeyName.
        /// </summary>
        public bool HasSubKey(string subKeyName)
        {
            using (RegistryKey registryKey = BaseKey.OpenSubKey(Subkey))
            {
                if (registryKey != null)
                {
                    using (RegistryKey registrySubKey = registryKey.OpenSubKey(subKeyName))
                    {
                        return (registrySubKey != null) ? true : false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies values only, not nested subkeys, and keeps each value's registry kind. Same-named
        /// values in the destination are overwritten and others are kept. Nothing happens when the
        /// source is missing.
        /// </summary>
        public void CopySubKeyValues(string fromSubKey, string toSubKey)
        {
            using(RegistryKey sourceKey = BaseKey.OpenSubKey(Subkey.ToString() + @"\" + fromSubKey))
            {
                if (sourceKey == null)
                {
                    return;
                }

                using (RegistryKey destinationKey = BaseKey.CreateSubKey(Subkey.ToString() + @"\" + toSubKey))
                {
                    if (destinationKey == null)
                    {
                        return;
                    }

                    foreach (string valueName in sourceKey.GetValueNames())
                    {
                        destinationKey.SetValue(valueName, sourceKey.GetValue(valueName), sourceKey.GetValueKind(valueName));
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the registry helper
        /// </summary>
        /// <param name="disposing">Specifies whether this is a real dispose or a finalization</param>
        private void Dispose(bool disposing)
        {
            // During finalization BaseKey may already be finalized, so it is closed only on an
            // explicit dispose.
            if (disposing && this.BaseKey != null)
            {
                this.BaseKey.Close();
            }
        }
    }
}
