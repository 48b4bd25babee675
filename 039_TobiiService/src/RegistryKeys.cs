/*
 * Reads opt-in flags stored as strings under a fixed HKLM registry path.
 */
using Microsoft.Win32;
using System;

namespace Tobii.Service
{
    public static class RegistryKeys
    {
        public const string PerUserPath = @"HKEY_LOCAL_MACHINE\Software\Tobii\EyeX\PerUser";

        private static bool ReadBoolValue(string key, bool defaultValue)
        {
            string value;
            try
            {
                // A non-string value such as a DWORD makes the cast throw, and it is handled here
                // like an access error.
                value = (string) Registry.GetValue(PerUserPath, key, null);
            }
            catch (Exception)
            {
                return defaultValue;
            }

            bool boolValue;
            // TryParse accepts only "true" or "false", in any case, so a missing value, or a value
            // like "1", returns the default.
            if (!bool.TryParse(value, out boolValue))
                return defaultValue;

            return boolValue;
        }

        public static bool TransmitUsageData
        {
            get { return ReadBoolValue("TransmitUsageData", false); }
        }

        public static bool TransmitLogging
        {
            get { return ReadBoolValue("TransmitLogging", false); }
        }
    }
}
