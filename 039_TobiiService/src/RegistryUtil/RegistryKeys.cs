using System;
using System.Security.Principal;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Logging;
using System.Linq;

namespace Tobii.Service.RegistryUtil
{
    public static class RegistryKeys
    {
        /// <summary>
        /// Per-user switches live under the 32-bit view of HKLM, so every user of the machine reads
        /// the same values.
        /// </summary>
        public const string PerUserPath = @"HKEY_LOCAL_MACHINE\Software\WOW6432Node\Tobii\EyeX\PerUser";
        public const string PerMachinePath = @"HKEY_LOCAL_MACHINE\Software\WOW6432Node\Tobii\EyeX";
        /// <summary>
        /// Relative path, opened under HKEY_USERS\&lt;userSid&gt; so each user's acceptance is kept
        /// apart.
        /// </summary>
        public const string EULAPath = @"Software\Tobii\EULA";

        /// <summary>
        /// Attempt to read a boolean value from the registry and returning defaultValue if all fails
        /// </summary>
        /// <param name="key">The key to read</param>
        /// <param name="defaultValue">The key to return if it is not present or if there are errors reading it</param>
        /// <param name="path">Optional path in registry</param>
        /// <returns>Boolean, read or return default</returns>
        private static bool ReadBoolValue(string key, bool defaultValue, string path = PerUserPath)
        {
            string value;
            try
            {
                // We don't want to throw on old behavior so return default value if errors occur.
                value = (string)Registry.GetValue(path, key, null);
            }
            catch (Exception)
            {
                return defaultValue;
            }

            bool read;
            // A missing value gives null, and bool.TryParse fails on null, so absent, non-string
            // or unparsable data all fall back to defaultValue.
            return bool.TryParse(value, out read) ? read : defaultValue;
        }

        /// <summary>
        /// Attempt to read number value from the registry and returning defaultValue if all fails
        /// </summary>
        /// <param name="key">The key to read</param>
        /// <param name="defaultValue">The key to return if it is not present or if there are errors reading it</param>
        /// <param name="path">Optional path in registry</param>
        /// <returns>Integer, read or return default</returns>
        private static uint ReadIntegerValue(string key, uint defaultValue, string path = PerUserPath)
        {
            string value;
            try
            {
                // We don't want to throw on old behavior so return default value if errors occur.
                value = (string)Registry.GetValue(path, key, null);
            }
            catch (Exception)
            {
                return defaultValue;
            }

            uint number;
            // Only plain non-negative decimal text parses; a negative or too large number gives
            // defaultValue.
            return uint.TryParse(value, out number) ? number : defaultValue;
        }

        /// <summary>
        /// Reads one EULA value for the given user SID; a missing key, missing value or any read
        /// error returns defaultValue.
        /// </summary>
        public static string ReadEULA(string key, string defaultValue, string userSid)
        {
            string value = defaultValue;
            try
            {
                using (var subKey = Registry.Users.OpenSubKey(userSid + @"\" + EULAPath, false))
                {
                    if(subKey != null) {
                        // Checking the name first keeps defaultValue for a missing value instead
                        // of replacing it with null.
                        if (subKey.GetValueNames().Contains(key))
                        {
                            value = (string)subKey.GetValue(key);
                        }
                        //else the value wasn't there, change nothing
                    }
                    //else the key wasn't there, return default value
                    
                }
            }
            catch (Exception )
            {
            }
            return value;
        }

        /// <summary>
        /// Creates the key if needed and returns false on any failure instead of throwing, so
        /// callers must check the result.
        /// </summary>
        public static bool WriteEULA(string key, string value, string userSid)
        {
            try
            {
                using (var subKey = Registry.Users.CreateSubKey(userSid + @"\" + EULAPath, true))
                {
                    subKey.SetValue(key, value);
                }
            }
            catch (Exception )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is the transmit logging enabled
        /// </summary>
        public static bool TransmitLogging => ReadBoolValue("TransmitLogging", false, PerUserPath);

        /// <summary>
        /// Is the usage data transmit enabled
        /// </summary>
        public static bool TransmitUsageData => ReadBoolValue("TransmitUsageData", false, PerUserPath);

        /// <summary>
        /// Is the eye tracking enabled
        /// </summary>
        public static bool EyeTrackingEnabled => ReadBoolValue("EyeTrackingEnabled", true, PerUserPath);
    }
}
