/*
 * Persists the analytics anonymous ID and user ID as string values under one subkey of the current
 * user's registry hive. Each property access opens the subkey again. Both helpers catch exceptions
 * and report them through Trace, so callers never see registry failures.
 */
using Microsoft.Win32;

using System;
using System.Diagnostics;

namespace Briteza.Access.Metrics.Utils
{
    internal static class RegistryKeys
    {
        private static readonly RegistryKey CurrentUserBaseKey = Registry.CurrentUser;

        private const string CompanyName = "Tobii Peltemex";

        /// <summary>
        /// Both values live under this single subkey, which sits below Software in the current user
        /// hive.
        /// </summary>
        private const string AnalyticsPath = @"Software\" + CompanyName + @"\Analytics";

        private const string AnalyticsAnonymousIdValue = "AnonymousId";

        private const string AnalyticsUserIdValue = "UserId";

        public static string AnalyticsAnonymousId
        {
            get => ReadRegistryKey(CurrentUserBaseKey, AnalyticsPath, AnalyticsAnonymousIdValue);
            set => CreateRegistryKey(CurrentUserBaseKey, AnalyticsPath, AnalyticsAnonymousIdValue, value);
        }

        public static string AnalyticsUserId
        {
            get => ReadRegistryKey(CurrentUserBaseKey, AnalyticsPath, AnalyticsUserIdValue);
            set => CreateRegistryKey(CurrentUserBaseKey, AnalyticsPath, AnalyticsUserIdValue, value);
        }

        /// <summary>
        /// Returns an empty string when the subkey is missing, null when the value is absent or not
        /// a string, and null when reading throws; the user model treats all three as blank.
        /// </summary>
        private static string ReadRegistryKey(RegistryKey baseKey, string path, string key)
        {
            try
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(path))
                {
                    if (subKey == null)
                    {
                        Trace.TraceWarning($"{nameof(ReadRegistryKey)}: Path doesn't exists! [Path = {path}, Key = {key}]");
                        return string.Empty;
                    }

                    return subKey.GetValue(key) as string;
                }
            }
            catch (Exception _ex)
            {
                Trace.TraceError($"{nameof(ReadRegistryKey)}: Failed to read registry key! [Path = {path}, Key = {key}]\n{_ex}");
                return null;
            }
        }

        private static void CreateRegistryKey(RegistryKey baseKey, string path, string key, object value)
        {
            try
            {
                // CreateSubKey opens an existing subkey or creates it, so the first write also
                // creates the whole path.
                using (RegistryKey subKey = baseKey.CreateSubKey(path))
                {
                    subKey?.SetValue(key, value);
                }
            }
            catch (Exception _ex)
            {
                Trace.TraceError($"{nameof(CreateRegistryKey)}: Failed to create registry key! [Path = {path}, Key = {key}, Value = {value}]\n{_ex}");
            }
        }
    }
}
