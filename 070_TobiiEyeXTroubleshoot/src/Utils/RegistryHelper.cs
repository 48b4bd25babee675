using System;
using System.Linq;
using Microsoft.Win32;

namespace Tobii.EyeX.Troubleshoot.Utils
{
    /// <summary>
    /// Reads Tobii licence (EULA) versions and installed product versions from the registry. Most
    /// lookups return an empty string or null instead of throwing.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// This Method let you know the current version assumed to be installed on the system
        /// </summary>
        /// <returns>
        /// This method returns the version of the installed EULA. This version could differ from the true installed EULA version which redistributabels will be installed
        /// Could be referred to as repacked version
        /// </returns>
        public static string GetInstalledEulaVersion()
        {
            // Generation 3 keeps the licence values under HKCU and generation 2 under HKLM, both
            // in the 32-bit view. Any other generation, including 0 when detection fails, yields
            // an empty string.
            if (StackGenerationNumber() == 3)
            {
                return GetKey(InstalledVersionFieldKey, OpenBundle3RegistryKey);
            }
            if (StackGenerationNumber() == 2)
            {
                return GetKey(InstalledVersionFieldKey, OpenBundle2RegistryKey);
            }
            return string.Empty;
        }
        /// <summary>
        /// This Method let you know the version of the EULA acknowledged by the user.
        /// </summary>
        /// <returns>
        /// This method returns the version last acknowledged version of the EULA by the user atempting and succeding in an install
        /// </returns>
        public static string GetAcknowledgedEulaVersion()
        {
            if (StackGenerationNumber() == 3)
            {
                return GetKey(AcknowledgedVersionFieldKey, OpenBundle3RegistryKey);
            }
            if (StackGenerationNumber() == 2)
            {
                return GetKey(AcknowledgedVersionFieldKey, OpenBundle2RegistryKey);
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the major part of the bundle version, so "3.1.2" gives 3. A missing product or a
        /// version without a dot throws inside the try, and the method returns 0.
        /// </summary>
        public static int StackGenerationNumber()
        {
            try
            {
                var version = GetBundleVersion();
                return Int32.Parse(version.Substring(0, version.IndexOf(".", StringComparison.Ordinal)));
            }
            catch (Exception)
            {}
            return 0;
        }

        const String BundleRegistryKey = "SOFTWARE\\Tobii\\License";
        const String AcknowledgedVersionFieldKey = "AcknowledgedEulaVersion";
        const String InstalledVersionFieldKey = "InstalledEulaVersion";

        public static String GetBundleVersion(bool shouldContainPostfix = false)
        {
            return GetVersion("Tobii Eye Tracking", RegistryView.Default, shouldContainPostfix);
        }

        public static String GetBundleFamily()
        {
            using (var bundleKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Tobii\\Bundle"))
            {
                return bundleKey?.GetValue("Family")?.ToString();
            }
        }

        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private static String GetVersion(String displayName, RegistryView registryView = RegistryView.Registry64, bool shouldContainPostfix = true)
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            {
                using (var uninstallKey = localMachine.OpenSubKey(UninstallKey))
                {
                    if (uninstallKey != null)
                        foreach (var productKey in uninstallKey.GetSubKeyNames())
                        {
                            using (var product = uninstallKey.OpenSubKey(productKey))
                            {
                                try
                                {
                                    if (product?.GetValue("DisplayName")?.ToString().Contains(displayName) == true)
                                    {
                                        var version = product.GetValue("DisplayVersion").ToString();
                                        return shouldContainPostfix ? version : version.Remove(version.LastIndexOf('.'));
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the key or value is missing, or when opening it throws. The thrown
        /// case is logged as a warning. Callers treat null and empty the same way.
        /// </summary>
        private static String GetKey(String fieldName, Func<bool, RegistryKey> func)
        {
            try
            {
                using (RegistryKey key = func(false))
                {
                    return key?.GetValue(fieldName)?.ToString();
                }
            }
            catch (Exception ex)
            {
                Tobii.Tech.NETCommon.Logging.LogExtensions.LogWarning(new object(), string.Format("Couldn't get {0} with exception: {1}", fieldName, ex));
                return null;
            }
        }
        // this function does not handle null-ness
        private static RegistryKey OpenBundle3RegistryKey(Boolean writable)
        {
            // Generation 3 stores the licence values per user.
            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).OpenSubKey(BundleRegistryKey, writable);
        }

        // this function does not handle null-ness
        private static RegistryKey OpenBundle2RegistryKey(Boolean writable)
        {
            // Generation 2 stores the licence values machine-wide.
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(BundleRegistryKey, writable);
        }
    }
}
