/*
 * Opens or creates registry keys, forcing the 32-bit view unless a view is given, from either a
 * hive plus a relative path or a single full path string. A full path is split by trying each
 * hive's full name and its short alias in turn, and an unrecognized prefix throws
 * ArgumentOutOfRangeException. Returned keys belong to the caller to dispose, while the base key
 * opened for each call is disposed before returning.
 */
using System;
using Microsoft.Win32;


namespace Tobii.Tech.NETCommon.Registry
{
    public static class RegistryHive32Helper
    {
        public static RegistryKey OpenSubKey(RegistryHive hive, string keyInHive, bool writable = false)
        {
            return OpenSubKey(hive, RegistryView.Registry32, keyInHive, writable);
        }

        public static RegistryKey OpenSubKey(RegistryHive hive, RegistryView view, string keyInHive, bool writable = false)
        {
            // Disposing the base key leaves the returned subkey open, since it has its own handle;
            // OpenSubKey gives null when the path is missing.
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                return baseKey.OpenSubKey(keyInHive, writable);
            }
        }

        public static RegistryKey OpenSubKey(string fullKey, bool writable = false)
        {
            SeparateHiveAndKeyName(fullKey, out RegistryHive? hive, out string keyName);
            // hive is non-null here because SeparateHiveAndKeyName throws rather than returning
            // without a match.
            return OpenSubKey(hive.Value, keyName, writable);
        }

        public static RegistryKey CreateSubKey(RegistryHive hive, string keyInHive)
        {
            return CreateSubKey(hive, RegistryView.Registry32, keyInHive);
        }

        public static RegistryKey CreateSubKey(RegistryHive hive, RegistryView view, string keyInHive)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            {
                // Creates any missing keys along the path and opens the result writable.
                return baseKey.CreateSubKey(keyInHive);
            }
        }

        public static RegistryKey CreateSubKey(string fullKey)
        {
            SeparateHiveAndKeyName(fullKey, out RegistryHive? hive, out string keyName);
            return CreateSubKey(hive.Value, keyName);
        }

        /// <summary>
        /// PerformanceData has no entry here, so a full path starting with it is rejected.
        /// </summary>
        private static void SeparateHiveAndKeyName(string fullKey, out RegistryHive? hive, out string keyName)
        {
            if (IsHive(Microsoft.Win32.Registry.ClassesRoot.Name, "HKCR", RegistryHive.ClassesRoot, fullKey, out hive, out keyName))
            {
                return;
            }
            if (IsHive(Microsoft.Win32.Registry.CurrentUser.Name, "HKCU", RegistryHive.CurrentUser, fullKey, out hive, out keyName))
            {
                return;
            }
            if (IsHive(Microsoft.Win32.Registry.LocalMachine.Name, "HKLM", RegistryHive.LocalMachine, fullKey, out hive, out keyName))
            {
                return;
            }
            if (IsHive(Microsoft.Win32.Registry.Users.Name, "HKU", RegistryHive.Users, fullKey, out hive, out keyName))
            {
                return;
            }
            if (IsHive(Microsoft.Win32.Registry.CurrentConfig.Name, "HKCC", RegistryHive.CurrentConfig, fullKey, out hive, out keyName))
            {
                return;
            }
            throw new ArgumentOutOfRangeException("FullKey hive could not be identified (fullKey: '" + fullKey + "').");
        }

        private static bool IsHive(string hiveName, string alternateName, RegistryHive suggestedHive, string fullKey, out RegistryHive? hive, out string keyName)
        {
            var isHive = fullKey.StartsWith(hiveName) || fullKey.StartsWith(alternateName);
            // For "HKLM\SOFTWARE\X" the full name doesn't match, so the prefix length is 4, and
            // Remove(0, 5) also drops the separator, leaving "SOFTWARE\X". The character after the
            // prefix is always treated as the separator.
            var prefixLength = fullKey.StartsWith(hiveName) ? hiveName.Length : alternateName.Length;
            hive = isHive ? suggestedHive : (RegistryHive?)null;
            keyName = isHive ? fullKey.Remove(0, prefixLength + 1) : null;
            return isHive;
        }
    }
}
