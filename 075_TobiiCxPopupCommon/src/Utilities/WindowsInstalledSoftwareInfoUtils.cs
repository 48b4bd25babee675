using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Version = Tobii.Cx.Popup.Server.Data.DomainModel.Version;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// The installed software as Windows lists it under the machine's Uninstall keys (DisplayName,
    /// DisplayVersion, Language; the subkey name is the product code).
    /// </summary>
    public static class WindowsInstalledSoftwareInfoUtils
    {
        private static readonly string[] UninstallKeyPaths =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        private class UninstallEntry
        {
            public string ProductCode;
            public string DisplayName;
            public string DisplayVersion;
            public int? Language;
        }

        /// <summary>
        /// The installed software that the server knows by one of its names, each with its
        /// installed version, product code and language.
        /// </summary>
        public static List<Software> GetCurrentSoftware(IDictionary<string, Software> availableSoftwareOnServer)
        {
            var currentSoftware = new List<Software>();
            foreach (var entry in ReadUninstallEntries())
            {
                Software serverSoftware;
                System.Version version;
                if (entry.DisplayName != null && availableSoftwareOnServer.TryGetValue(entry.DisplayName, out serverSoftware)
                    && System.Version.TryParse(entry.DisplayVersion, out version))
                {
                    currentSoftware.Add(new Software
                    {
                        Name = serverSoftware.Name,
                        CurrentVersion = new Version { FullVersion = version },
                        ProductCode = entry.ProductCode,
                        Language = entry.Language
                    });
                }
            }

            return currentSoftware;
        }

        /// <summary>
        /// Whether the software's recommended version is the installed one.
        /// </summary>
        public static InstallationStateResult IsInstalled(Software software)
        {
            var names = software.AllNames;
            var entry = ReadUninstallEntries().FirstOrDefault(e => names.Contains(e.DisplayName));
            if (entry == null)
            {
                return InstallationStateResult.NotInstalled;
            }

            System.Version version;
            var recommended = software.RecommendedVersion?.FullVersion;
            return recommended != null && System.Version.TryParse(entry.DisplayVersion, out version) && version == recommended
                ? InstallationStateResult.InstalledExpectedVersion
                : InstallationStateResult.InstalledOtherVersion;
        }

        private static IEnumerable<UninstallEntry> ReadUninstallEntries()
        {
            var entries = new List<UninstallEntry>();
            foreach (var path in UninstallKeyPaths)
            {
                try
                {
                    using (var uninstallKey = Registry.LocalMachine.OpenSubKey(path))
                    {
                        if (uninstallKey == null)
                        {
                            continue;
                        }

                        foreach (var productCode in uninstallKey.GetSubKeyNames())
                        {
                            using (var productKey = uninstallKey.OpenSubKey(productCode))
                            {
                                if (productKey == null)
                                {
                                    continue;
                                }

                                int language;
                                entries.Add(new UninstallEntry
                                {
                                    ProductCode = productCode,
                                    DisplayName = productKey.GetValue("DisplayName") as string,
                                    DisplayVersion = productKey.GetValue("DisplayVersion") as string,
                                    Language = int.TryParse(Convert.ToString(productKey.GetValue("Language")), out language) ? language : (int?)null
                                });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("Could not read the installed software from " + path, e);
                }
            }

            return entries;
        }
    }
}
