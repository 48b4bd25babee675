/*
 * Builds tag strings for a support request by mapping an eye tracker model name to a product tag,
 * classifying the running Windows release and reading an installed bundle version from the
 * registry. The two properties recompute on every read by calling the private registry-based
 * helpers. Both helpers return an empty string when detection fails, logging the exception message
 * instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Troubleshoot.ZendeskApi
{
    public class CustomerSupportHelper
    {
        /// <summary>
        /// Keys are compared case-insensitively with the invariant culture, so "is4 large ac" finds
        /// the same tag as "IS4 LARGE AC", and several model names can share one tag.
        /// </summary>
        private readonly Dictionary<string, string> _eyeTrackerModelMap = 
            new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase) 
            {
                   { "IS4 Base DAW",                "cyberel_17_r4_w_tobii" },
                   { "IS4 LARGE 101",               "predator_x_27" },
                   { "IS4 LARGE 104",               "predator_x_27" },
                   { "IS4 LARGE 105",               "predator_z301ct" },
                   { "IS4 LARGE AC",                "predator_21x" },
                   { "IS4 BASE AC",                 "acer_v_nitro" },
                   { "IS4 LARGE PERIPHERAL",        "4c" },
            };
        /// <summary>
        /// Empty on a non-NT platform, or when the registry lookup throws.
        /// </summary>
        public string OS
        {
            get
            {
                return GetOSVersion();
            }
        }

        /// <summary>
        /// Each read scans the uninstall registry again because no value is cached.
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return GetBundleVersion();
            }
        }

        /// <summary>
        /// An unknown model returns the default tag instead of throwing, so "IS4 LARGE 999" yields
        /// "other_unknown_eyetracker".
        /// </summary>
        public string GetProductTag(string model)
        {
            string productTag = "other_unknown_eyetracker";
            if (_eyeTrackerModelMap.ContainsKey(model))
            {
                productTag = _eyeTrackerModelMap[model];
            }
            return productTag;
        }

        private string GetOSVersion()
        {
            string operatingSystem = string.Empty;
            var platformId = Environment.OSVersion.Platform;
            var systemVersion = Environment.OSVersion.Version;

            if (platformId != PlatformID.Win32NT)
            {
                return string.Empty;
            }

            try
            {

                // The registry product name is checked before the version numbers, so a Windows 10
                // machine is labeled from that name. Otherwise 6.1 maps to windows_7, 6.2 to
                // windows_8 and 6.3 to windows_8_1, while any other 6.x minor or any other major
                // gets the generic tag.
                if (!IsWindows10())
                {
                    if (systemVersion.Major == 6)
                    {
                        switch (systemVersion.Minor)
                        {
                            case 1:
                                operatingSystem = "windows_7";
                                break;
                            case 2:
                                operatingSystem = "windows_8";
                                break;
                            case 3:
                                operatingSystem = "windows_8_1";
                                break;
                            default:
                                operatingSystem = "windows__other_";
                                break;
                        }
                    }
                    else
                    {
                        operatingSystem = "windows__other_";
                    }
                }
                else
                {
                    operatingSystem = "windows_10";
                }

            }
            catch (Exception e)
            {
                // The tag stays the empty string it started as, so callers get empty rather than
                // an exception.
                this.LogError(e.Message);
            }

            return operatingSystem;
        }

        private bool IsWindows10()
        {
            using (var currentVersionKey = Microsoft.Win32.Registry.LocalMachine
                                            .OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
            {
                var productName = (string)currentVersionKey.GetValue("ProductName");
                // True only when the ProductName value begins with "Windows 10".
                return productName.StartsWith("Windows 10");
            }
        }

        private string GetBundleVersion()
        {
            string bundleVersion = string.Empty;
            string uninstallregpath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            try
            {
                using (var uninstallkey = Registry.LocalMachine.OpenSubKey(uninstallregpath))
                {
                    // OpenSubKey returns null for an absent key, leaving the version empty.
                    if (uninstallkey != null)
                    {

                        foreach (string subkeyname in uninstallkey.GetSubKeyNames())
                        {
                            using (var subkey = uninstallkey.OpenSubKey(subkeyname))
                            {
                                // Each subkey gets its own try, so a failing entry is skipped and
                                // the scan goes on. For example, a matching name with no
                                // DisplayVersion value makes ToString throw on null.
                                try
                                {
                                    // The null-conditional skips entries without a DisplayName,
                                    // CompareTo gives 0 only for an equal string, and the first
                                    // match ends the loop.
                                    if (subkey != null && subkey.GetValue("DisplayName")?.ToString().CompareTo("Tobii Eye Tracking") == 0)
                                    {
                                        bundleVersion = subkey.GetValue("DisplayVersion").ToString();
                                        break;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    
                }
            }
            catch (Exception e)
            {
                // Failures while opening the uninstall key are logged, and an empty version is
                // returned.
                this.LogError(e.Message);
            }

            return bundleVersion;
        }
    }
}
