using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.ServiceBase.Contracts;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Finds the installed .NET Framework versions (the "NET Framework Setup\NDP" keys) that lie in
    /// a range.
    /// </summary>
    public class DotNetVersionDetector
    {
        private const string NdpKeyPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";

        /// <summary>
        /// The lowest "Release" value of each 4.5+ version under NDP\v4\Full, highest first.
        /// </summary>
        private static readonly KeyValuePair<int, Version>[] Releases =
        {
            new KeyValuePair<int, Version>(528040, new Version(4, 8)),
            new KeyValuePair<int, Version>(461808, new Version(4, 7, 2)),
            new KeyValuePair<int, Version>(461308, new Version(4, 7, 1)),
            new KeyValuePair<int, Version>(460798, new Version(4, 7)),
            new KeyValuePair<int, Version>(394802, new Version(4, 6, 2)),
            new KeyValuePair<int, Version>(394254, new Version(4, 6, 1)),
            new KeyValuePair<int, Version>(393295, new Version(4, 6)),
            new KeyValuePair<int, Version>(379893, new Version(4, 5, 2)),
            new KeyValuePair<int, Version>(378675, new Version(4, 5, 1)),
            new KeyValuePair<int, Version>(378389, new Version(4, 5))
        };

        private readonly DotNetVersionInfoRange _range;

        public DotNetVersionDetector(DotNetVersionInfoRange range)
        {
            _range = range;
        }

        /// <summary>
        /// The highest installed version in the range, or null when there is none (or no range).
        /// </summary>
        public DotNetVersionInfo GetHighestAcceptedNetVersion()
        {
            if (_range == null)
            {
                return null;
            }

            return GetInstalledVersions().Where(_range.Contains).OrderByDescending(v => v.Version).FirstOrDefault();
        }

        private static IEnumerable<DotNetVersionInfo> GetInstalledVersions()
        {
            var versions = new List<DotNetVersionInfo>();
            using (var ndp = Registry.LocalMachine.OpenSubKey(NdpKeyPath))
            {
                if (ndp == null)
                {
                    return versions;
                }

                foreach (var name in ndp.GetSubKeyNames().Where(n => n.StartsWith("v", StringComparison.Ordinal)))
                {
                    using (var key = ndp.OpenSubKey(name))
                    {
                        Version version;
                        if (name == "v4")
                        {
                            using (var full = key?.OpenSubKey("Full"))
                            {
                                if (full != null && Equals(full.GetValue("Install"), 1))
                                {
                                    versions.Add(new DotNetVersionInfo(GetV4Version(full), DotNetVersionType.DotNet40Full));
                                }
                            }
                        }
                        else if (key != null && Equals(key.GetValue("Install"), 1)
                                 && Version.TryParse(key.GetValue("Version") as string ?? name.Substring(1), out version))
                        {
                            versions.Add(new DotNetVersionInfo(version, DotNetVersionType.Net));
                        }
                    }
                }
            }

            return versions;
        }

        private static Version GetV4Version(RegistryKey full)
        {
            var release = full.GetValue("Release") as int?;
            if (release != null)
            {
                foreach (var pair in Releases.Where(pair => release >= pair.Key))
                {
                    return pair.Value;
                }
            }

            Version version;
            return Version.TryParse(full.GetValue("Version") as string, out version) ? version : new Version(4, 0);
        }
    }
}
