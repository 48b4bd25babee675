/*
 * Reads two updater values from the 32-bit view of HKEY_LOCAL_MACHINE. Each method opens and
 * disposes its own key and swallows any exception. A failed or absent bundle version yields null,
 * while a failed or absent account name yields an empty string.
 */
using System;
using Microsoft.Win32;


namespace Tobii.Tech.NETCommon.Registry
{
    public static class BundleInfoProvider
    {
        private const string VersionKey = "Version";
        private const string Account = nameof(Account);

        public static string GetBundleVersion()
        {
            string version = null;
            try
            {
                using (var bundleKey = RegistryHive32Helper.OpenSubKey(RegistryHive.LocalMachine, RegistryKeys.BundleRegistryKey))
                {
                    // GetValue gives null for a missing value; any other stored kind is turned
                    // into text by ToString.
                    version = bundleKey?.GetValue(VersionKey)?.ToString();
                }
            }
            catch (Exception)
            {
            }
            return version;
        }

        public static string GetBundleAccountName()
        {
            // Starts as empty rather than null, so a thrown exception still leaves "" as the
            // result.
            var account = string.Empty;

            try
            {
                using (var updaterKey = RegistryHive32Helper.OpenSubKey(RegistryHive.LocalMachine, RegistryKeys.UpdaterRegistryKey))
                {
                    account = updaterKey?
                        .GetValue(Account)?.ToString() ?? "";
                }
            }
            catch (Exception) { }

            return account;
        }
    }
}
