/*
 * Reads and writes string values under a per-user EULA key in the users registry hive, found by
 * the user's SID. A read returns the default when the key or value is missing or any exception is
 * thrown. A write creates the key if needed and returns false on any exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Tobii.Service
{
    public static class ServiceRegistryUtil
    {
        public const string EULAPath = @"Software\Tobii\EULA";

        public static string ReadEULA(string key, string defaultValue, string userSid)
        {
            var toReturn = defaultValue;
            try
            {
                using (var regKey = Registry.Users.OpenSubKey(userSid + "\\" + EULAPath))
                {
                    if (regKey != null)
                    {
                        // The value name list comes from up to three tries; if all fail, the list
                        // is empty and the default is kept.
                        if (GetValueNames(regKey).Contains(key))
                        {
                            // If the value is not a string the cast throws, and the catch below
                            // returns the default.
                            toReturn = (string)regKey.GetValue(key);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return toReturn;
        }

        public static bool WriteEULA(string key, string value, string userSid)
        {
            try
            {
                using (var regKey = Registry.Users.CreateSubKey(userSid + "\\" + EULAPath))
                {
                    regKey.SetValue(key, value);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private static string[] GetValueNames(RegistryKey key)
        {
            var retries = 3;
            // The post-decrement test passes for 3, 2 and 1, which gives three tries with 50 ms
            // between them.
            while (retries-- > 0)
            {
                try
                {
                    return key.GetValueNames();
                }
                catch (IOException)
                {
                    Thread.Sleep(50);
                }
            }
            return new string[0];
        }
    }
}
