/*
 * Wraps a base registry key and a subkey path, both public and changeable, and offers reads,
 * writes, creation, deletion and enumeration on them. Most methods resolve paths against Subkey,
 * but CreateSubKey, DeleteValue and ReadAllStringKeys take paths relative to BaseKey itself, which
 * is why callers pass longer paths to those. Methods open the other keys they need per call, while
 * BaseKey lives as long as the helper and is closed by Dispose. Enumeration retries up to three
 * times on IOException, 50 ms apart, then logs an error and returns an empty result.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Tech.NETCommon.Registry
{
    public sealed class RegistryHelper : IDisposable, IRegistryHelper
    {
        /// <summary>
        /// Set the hive to local machine and a subkey to empty
        /// </summary>
        public RegistryHelper() : this(RegistryHive.LocalMachine, string.Empty) { }

        /// <summary>
        /// Set the hive and a subkey to empty
        /// </summary>
        /// <param name="hive">hive to set as base key</param>
        public RegistryHelper(RegistryHive hive) : this(hive, string.Empty) { }

        /// <summary>
        /// Create a registry helper with a hive and a subkey
        /// </summary>
        /// <param name="hive">hive to set as base key</param>
        /// <param name="subkey">subkey to use</param>
        public RegistryHelper(RegistryHive hive, string subkey)
        {
            Subkey = subkey;
            SetBaseKey(hive, RegistryView.Default);
        }

        /// <summary>
        /// Set or change the base key
        /// </summary>
        /// <param name="hive">hive to open</param>
        /// <param name="view">hive view to open</param>
        public void SetBaseKey(RegistryHive hive, RegistryView view)
        {
            // With the default view, the shared static hive keys are used directly; any other view
            // opens a fresh base key through OpenBaseKey.
            if (view == RegistryView.Default)
            {
                switch (hive)
                {
                    case RegistryHive.ClassesRoot:
                        BaseKey = Microsoft.Win32.Registry.ClassesRoot;
                        break;
                    case RegistryHive.CurrentConfig:
                        BaseKey = Microsoft.Win32.Registry.CurrentConfig;
                        break;
                    case RegistryHive.CurrentUser:
                        BaseKey = Microsoft.Win32.Registry.CurrentUser;
                        break;
                    case RegistryHive.LocalMachine:
                        BaseKey = Microsoft.Win32.Registry.LocalMachine;
                        break;
                    case RegistryHive.PerformanceData:
                        BaseKey = Microsoft.Win32.Registry.PerformanceData;
                        break;
                    case RegistryHive.Users:
                        BaseKey = Microsoft.Win32.Registry.Users;
                        break;
                    // Any other hive value is rejected here; for non-default views, checking is
                    // left to OpenBaseKey.
                    default:
                        throw new NotSupportedException("Unsupported registry hive");
                }
            }
            else
            {
                BaseKey = RegistryKey.OpenBaseKey(hive, view);
            }
        }

        /// <summary>
        /// Used by OpenSubkeyOfCurrentUser to take an existing key as base without going through
        /// SetBaseKey.
        /// </summary>
        private RegistryHelper(RegistryKey baseKey, string subKey)
        {
            BaseKey = baseKey;
            Subkey = subKey;
        }

        /// <summary>
        /// Dispose(false) does nothing, so BaseKey is closed only by an explicit Dispose or Close.
        /// </summary>
        ~RegistryHelper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Settable, so a caller can swap the base key; Dispose closes whichever key is held at
        /// that time.
        /// </summary>
        public RegistryKey BaseKey { get; set; }

        public string Subkey { get; set; }

        public static RegistryHelper OpenSubkeyOfCurrentUser(string subkey)
        {
            return new RegistryHelper(Microsoft.Win32.Registry.CurrentUser, subkey);
        }

        public string ReadKey(string keyName)
        {
            return ReadKey<string>(keyName);
        }

        public int ReadKeyInt(string keyName)
        {
            return ReadKey<int>(keyName);
        }

        public byte[] ReadKeyBinary(string keyName)
        {
            return ReadKey<byte[]>(keyName);
        }

        
        /// <summary>
        /// Opens Subkey read-only and casts the raw value to T. A missing subkey returns
        /// default(T), as does any of the five caught exception types, which are also logged as
        /// warnings. Other exceptions, for example from the cast, propagate after the finally block
        /// closes the key.
        /// </summary>
        public T ReadKey<T>(string keyName)
        {
            var key = default(T);

            var baseKey = BaseKey;
            RegistryKey openedSubkey = null;
            try
            {
                openedSubkey = baseKey.OpenSubKey(Subkey);
                if (openedSubkey != null)
                {
                    key = (T)openedSubkey.GetValue(keyName);
                }
            }
            catch (ArgumentNullException e)
            {
                this.LogWarning("Unable to read registry key", e);
            }
            catch (IOException e)
            {
                this.LogWarning("Unable to read registry key", e);
            }
            catch (ObjectDisposedException e)
            {
                this.LogWarning("Unable to read registry key", e);
            }
            catch (SecurityException e)
            {
                this.LogWarning("Unable to read registry key", e);
            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Unable to read registry key", e);
            }
            finally
            {
                openedSubkey?.Close();
            }

            return key;
        }

        /// <summary>
        /// CreateSubKey opens Subkey writable, creating it and any missing parents if absent, and
        /// the value kind follows value's runtime type. Exceptions are not caught; the method
        /// returns false only if the opened key comes back null.
        /// </summary>
        public bool WriteKey(string keyName, object value)
        {
            var ret = false;

            var baseKey = BaseKey;
            RegistryKey openedSubkey = null;
            try
            {
                openedSubkey = baseKey.CreateSubKey(Subkey);
                if (openedSubkey != null)
                {
                    openedSubkey.SetValue(keyName, value);
                    ret = true;
                }
            }
            finally
            {
                openedSubkey?.Close();
            }

            return ret;
        }

        /// <summary>
        /// The path is relative to BaseKey, not Subkey, and the created key is discarded; returns
        /// true whenever nothing throws.
        /// </summary>
        public bool CreateSubKey(string subKey)
        {
            var baseKey = BaseKey;
            baseKey.CreateSubKey(subKey, false);
            return true;
        }

        /// <summary>
        /// Opens Subkey writable, then creates key beneath it; returns true once creation doesn't
        /// throw.
        /// </summary>
        public bool CreateNestedKey(string key)
        {
            using (var baseKey = BaseKey.OpenSubKey(Subkey, true))
            {
                RegistryKey openedSubkey = null;
                try
                {
                    openedSubkey = baseKey.CreateSubKey(key);
                    return true;
                }
                finally
                {
                    openedSubkey?.Close();
                    openedSubkey = null;
                }
            }
        }

        public bool DeleteSubkey()
        {
            var baseKey = BaseKey;
            // Passing false makes a missing Subkey a no-op; DeleteSubKey still throws if Subkey
            // has child keys.
            baseKey.DeleteSubKey(Subkey, false);
            return true;
        }

        public bool DeleteSubkeyTree()
        {
            var baseKey = BaseKey;
            // Removes Subkey with everything below it; a missing key is ignored.
            baseKey.DeleteSubKeyTree(Subkey, false);
            return true;
        }

        public IReadOnlyList<string> GetAllSubkeysNamesForTobii()
        {
            // Same as GetAllSubkeys, filtered by a case-sensitive substring match on a fixed
            // literal.
            return GetAllSubkeys().Where(it => it.Contains("Tobii")).ToList();
        }

        public IReadOnlyList<string> GetAllSubkeys()
        {
            var baseKey = BaseKey;
            using (var openedSubkey = baseKey.OpenSubKey(Subkey))
            {
                if (openedSubkey == null)
                {
                    return new List<string>();
                }

                // Up to three attempts on IOException, sleeping 50 ms after each failure including
                // the last, so a lasting failure costs about 150 ms before the empty list is
                // returned.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        return openedSubkey.GetSubKeyNames();
                    }
                    catch (IOException e)
                    {
                        this.LogWarning($"Failed to get SubKeyNames from {Subkey}, retry no {i}", e);
                        Thread.Sleep(50);
                    }
                }

                this.LogError($"Failed to get SubKeyNames from {Subkey}, no more retries");
                return new List<string>();
            }
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True only when both Subkey and subKeyName beneath it can be opened read-only; subKeyName
        /// may be a multi-level path, which EnsureSubkeys relies on.
        /// </summary>
        public bool HasSubKey(string subKeyName)
        {
            using (RegistryKey baseKey = BaseKey.OpenSubKey(Subkey))
            {
                if (baseKey == null)
                    return false;
                using (RegistryKey subkey = baseKey.OpenSubKey(subKeyName))
                {
                    if (subkey == null)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a value from Subkey\subSubKey. Returns null if either key or the value is missing;
        /// the cast throws if the value isn't a string.
        /// </summary>
        public string ReadNestedKey(string keyName, string subSubKey)
        {
            using (var baseKey = BaseKey.OpenSubKey(Subkey))
            {
                using (var subkey = baseKey?.OpenSubKey(subSubKey))
                {
                    return (string)subkey?.GetValue(keyName);
                }
            }
        }

        /// <summary>
        /// Deletes the given value .
        /// </summary>
        /// <param name="registrySubKey"> key to delete from</param>
        /// <param name="valueName">the name of the value in the key.</param>
        /// <returns> true if delete was successful.</returns>
        public bool DeleteValue(string registrySubKey, string valueName)
        {
            // registrySubKey is relative to BaseKey. A missing key gives false, while a missing
            // value makes RegistryKey.DeleteValue throw.
            using (var openKey = BaseKey.OpenSubKey(registrySubKey, true))
            {
                if (openKey == null)
                    return false;

                openKey.DeleteValue(valueName);
                return true;
            }
        }

        /// <summary>
        /// Collects string values from registrySubKey, relative to BaseKey, and recursively from
        /// each subkey whose name contains keyFilter. Only the first level is filtered, because the
        /// recursion uses the default empty filter, which every name contains. Subkey values are
        /// gathered first, so a parent value overwrites a same-named one from below, and among
        /// siblings the later one wins.
        /// </summary>
        public ReadOnlyDictionary<string, string> ReadAllStringKeys(string registrySubKey, string keyFilter = "")
        {
            using (var key = BaseKey.OpenSubKey(registrySubKey))
            {
                if (key != null)
                {
                    // Each IOException retry restarts the whole collection with a fresh
                    // dictionary, so partial results from a failed attempt aren't mixed in.
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            var all = new Dictionary<string, string>();

                            foreach (var subKey in key.GetSubKeyNames())
                            {
                                if (subKey.Contains(keyFilter))
                                {
                                    foreach (var value in ReadAllStringKeys(registrySubKey + "\\" + subKey))
                                        all[value.Key] = value.Value;
                                }
                            }

                            foreach (var valueName in key.GetValueNames())
                            {
                                // Only RegistryValueKind.String is kept; expandable, multi-string,
                                // numeric and binary values are skipped.
                                if (key.GetValueKind(valueName) == RegistryValueKind.String)
                                    all[valueName] = (string)key.GetValue(valueName);
                            }

                            return new ReadOnlyDictionary<string, string>(all);
                        }
                        catch (IOException e)
                        {
                            this.LogWarning($"Failed to get SubKeyNames from {registrySubKey}, retry no {i}", e);
                            Thread.Sleep(50);
                        }
                    }
                }
            }

            // Reached both after three failed attempts and when registrySubKey can't be opened, so
            // a missing key also logs this error before returning an empty dictionary.
            this.LogError($"Failed to get SubKeyNames from {registrySubKey}, no more retries");

            return new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());

        }

        /// <summary>
        /// Splits every element on backslashes and walks the segments, checking each growing prefix
        /// under Subkey. Missing prefixes are created through CreateSubKey, which needs the Subkey
        /// prefix because it is BaseKey-relative. For example, with Subkey "A",
        /// EnsureSubkeys("B\\C") checks A\B and then A\B\C. Returns true only if nothing had to be
        /// created.
        /// </summary>
        public bool EnsureSubkeys(params string[] pathElements)
        {
            bool pathExits = true;
            var handledPath = new List<string>();
            var unhandled = new Queue<string>(pathElements.SelectMany(k => k.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)));
            while (unhandled.Any())
            {
                var nextSegment = unhandled.Dequeue();
                handledPath.Add(nextSegment);
                var key = string.Join("\\", handledPath);
                if (!HasSubKey(key))
                {
                    pathExits = false;
                    CreateSubKey(string.IsNullOrEmpty(Subkey) ? key : Subkey + "\\" + key);
                }
            }
            return pathExits;
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (BaseKey != null)
                {
                    BaseKey.Close();
                }
            }
        }
    }
}
