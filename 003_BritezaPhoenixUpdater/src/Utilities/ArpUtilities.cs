/*
 * Rewrites the DisplayVersion and InstallDate entries of an installed product's Add/Remove
 * Programs record. The product is found by its DisplayName under the machine's Uninstall key,
 * searching the 64-bit registry view and then the 32-bit one. The view where it was found is then
 * reopened to write through it.
 */
using System;
using Microsoft.Win32;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Utilities
{
    public static class ArpUtilities
    {
        private const string ClassId = nameof(ArpUtilities);

        /// <summary>
        /// Argument errors are thrown to the caller; every failure after that is logged and
        /// reported as false.
        /// </summary>
        public static bool UpdateArpVersion(ILog log, string applicationName, Version newVersion)
        {
            if (string.IsNullOrWhiteSpace(applicationName))
                throw new ArgumentNullException(nameof(applicationName), "You need to specify a product name to target.");

            if (newVersion == null)
                throw new ArgumentNullException(nameof(newVersion), "You need to specify a new version to use.");

            try
            {
                var applicationRegistryKey = FindProductKey(log, applicationName, out var view);
                if (string.IsNullOrWhiteSpace(applicationRegistryKey))
                {
                    log.ErrorCallerData(ClassId);
                    return false;
                }

                using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var product = hive.CreateSubKey(applicationRegistryKey.Substring(hive.Name.Length + 1)))
                {
                    // ToString(4) throws when Build or Revision is undefined, e.g. for a Version
                    // of 1.2; that lands in the catch and returns false.
                    product.SetValue("DisplayVersion", newVersion.ToString(4), RegistryValueKind.String);
                    // Today's local date as eight digits: year, month, day.
                    product.SetValue("InstallDate", DateTime.Today.ToString("yyyyMMdd"), RegistryValueKind.String);
                }

                return true;
            }
            catch (Exception exception)
            {
                log.ErrorCallerData(ClassId, "Unable to update ARP.", exception);
                return false;
            }
        }

        private static string FindProductKey(ILog log, string name, out RegistryView view)
        {
            view = RegistryView.Default;
            var architectures = new[] { RegistryView.Registry64, RegistryView.Registry32 };
            foreach (var architecture in architectures)
            {
                using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, architecture))
                {
                    var arpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                    using (var key = hive.OpenSubKey(arpKey))
                    {
                        // A missing Uninstall key ends the whole search with null, without trying
                        // the next view.
                        if (key == null)
                            return null;

                        foreach (var subKey in key.GetSubKeyNames())
                        {
                            using (var product = key.OpenSubKey(subKey))
                            {
                                // Exact, case-sensitive string equality; the first matching subkey
                                // wins.
                                var displayName = product.ReadRegistryKey("DisplayName");
                                if (displayName == name)
                                {
                                    log.DebugCallerData(ClassId, $"Found match in {subKey}!");
                                    view = architecture;
                                    return product?.Name;
                                }
                            }
                        }
                    }
                }
            }

            log.ErrorCallerData("RegistryKeys", $"Found no matches for [{name}]!");
            return null;
        }
    }
}
