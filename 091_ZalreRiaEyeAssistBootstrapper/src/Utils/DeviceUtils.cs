using System;
using System.Linq;
using System.Management;

namespace ZalreRia.EyeAssist.Bootstrapper.Utils
{
    /// <summary>
    /// Identifies the hardware model through WMI.
    /// </summary>
    public static class DeviceUtils
    {
        public const string ISeriesI13Identifier = "TDG13";
        public const string ISeriesI16Identifier = "TDG16";
        private const int IdentifierLength = 5;

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <returns></returns>
        public static string GetIdentifier()
        {
            // Only the first Win32_ComputerSystemProduct instance is read; null is returned when
            // there is none.
            using (var winMgmtsSearcher = new ManagementObjectSearcher(new SelectQuery("Win32_ComputerSystemProduct")))
            {
                using (var winMgmtsResults = winMgmtsSearcher.Get())
                {
                    foreach (var winMgmtsQuery in winMgmtsResults)
                    {
                        using (winMgmtsQuery)
                        {
                            return winMgmtsQuery["IdentifyingNumber"] as string;
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Determines whether this instance is running on the specified device identifiers.
        /// </summary>
        /// <param name="deviceIdentifiers">The device identifiers.</param>
        /// <returns>
        ///   <c>true</c> if the device identifier is one of the supplied identifiers; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRunningOn(params string[] deviceIdentifiers)
        {
            // An empty list never matches, so no WMI query is made.
            if (deviceIdentifiers == null || deviceIdentifiers.Length == 0)
            {
                return false;
            }

            var identifier = GetIdentifier();
            // An unknown serial is treated as not matching, so installation goes ahead.
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }

            // A I-Series I13/I16 identifier looks like 'TDG130310XXXXX' where the first five characters are the "device name".
            identifier = identifier.Length > IdentifierLength ? identifier.Substring(0, IdentifierLength) : identifier;
            // Compares only the first five characters, e.g. "TDG130310XXXXX" becomes "TDG13";
            // shorter serials are compared whole.
            return deviceIdentifiers.Any(deviceId => string.Equals(identifier, deviceId, StringComparison.OrdinalIgnoreCase));
        }
    }
}
