/*
 * Reads and writes string values under HKEY_LOCAL_MACHINE. A missing key reads as an empty string,
 * while a missing or non-string value reads as null; booleans are stored as text.
 */
using Microsoft.Win32;

namespace Briteza.Phoenix.Updater.Utilities.Extensions
{
    public static class RegistryExtensions
    {
        public static string ReadRegistryKey(this string path, string key)
        {
            using (var registryKey = Registry.LocalMachine.OpenSubKey(path))
            {
                if (registryKey == null)
                    return string.Empty;

                return registryKey.GetValue(key) as string;
            }
        }

        public static string ReadRegistryKey(this RegistryKey parent, string key)
        {
            if (parent == null)
                return string.Empty;

            return parent.GetValue(key) as string;
        }

        public static bool ReadRegistryKeyBoolean(this string path, string key)
        {
            var isValid = bool.TryParse(path.ReadRegistryKey(key), out var value);
            // Anything other than "true" in any case, including a missing value, reads as false.
            return isValid && value;
        }

        public static void WriteRegistryKey(this string path, string key, object value)
        {
            // Opens the key writable but doesn't create it, so nothing is written when it is
            // absent; true is stored as "True".
            using (var registryKey = Registry.LocalMachine.OpenSubKey(path, true))
                registryKey?.SetValue(key, $"{value}", RegistryValueKind.String);
        }
    }
}
