/*
 * Answers whether applications are installed by scanning the machine-wide uninstall entries in the
 * registry for a matching DisplayName. Each static list groups the alternative display names of
 * one application. IsAnyInstalled checks such a list by calling IsInstalled for each name until
 * one matches. Each IsInstalled call opens and scans the uninstall key afresh, and no result is
 * cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace Briteza.Bundle.Utils
{
    public static class InstalledApplicationsUtils
    {
        /// <summary>
        /// Display names are matched whole and ignoring case, so each spelling an application may
        /// register under needs its own entry.
        /// </summary>
        public static IEnumerable<string> Tgis { get; } = new[]
        {
            "Tobii Peltemex Gaze Interaction Software", "Tobii Gaze Interaction Software"
        };

        public static IEnumerable<string> WindowsControl2 { get; } = new[] { "Tobii Peltemex Windows Control" };
        public static IEnumerable<string> GazePoint { get; } = new[] { "Tobii Peltemex Gaze Point" };
        public static IEnumerable<string> TETCore { get; } = new[] { "Tobii Eye Tracking" };

        private const string RegistryUninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static bool IsAnyInstalled(IEnumerable<string> applicationNames)
        {
            // A null or empty list yields false.
            return applicationNames != null && applicationNames.Any(IsInstalled);
        }

        public static bool IsInstalled(string applicationName)
        {
            if (string.IsNullOrWhiteSpace(applicationName))
            {
                return false;
            }

            try
            {
                using (var uninstallKeyRoot = Registry.LocalMachine.OpenSubKey(RegistryUninstallPath))
                {
                    if (uninstallKeyRoot == null)
                    {
                        return false;
                    }

                    var uninstallEntries = uninstallKeyRoot.GetSubKeyNames();

                    foreach (var entry in uninstallEntries)
                    {
                        using (var registryKey = uninstallKeyRoot.OpenSubKey(entry))
                        {
                            // Entries without a DisplayName are skipped rather than compared.
                            if (registryKey?.GetValue("DisplayName") == null)
                            {
                                continue;
                            }

                            var potentialApplicationName = registryKey.GetValue("DisplayName")?.ToString();
                            // This is a whole-string comparison, so a name that is only a prefix
                            // of the registered DisplayName does not match.
                            if (string.Equals(applicationName, potentialApplicationName, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any registry error is logged and the application is reported as not installed.
                Trace.TraceError($"Failed to check if '{applicationName}' is installed!\n{e}");
            }

            return false;
        }
    }
}
