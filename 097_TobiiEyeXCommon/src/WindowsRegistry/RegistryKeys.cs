/*
 * Registry value names and full registry paths where program settings are stored. The paths are
 * built once, when the class is first used.
 */
using Microsoft.Win32;

namespace Tobii.EyeX.Common.WindowsRegistry
{
    public static class RegistryKeys
    {
        public const string TransmitUsageStatisticsRegistryKey = "TransmitUsageData";
        public const string TransmitLoggingRegistryKey = "TransmitLogging";
        public const string InteractionEnabledKey = "InteractionEnabled";
        public const string EyeTrackingEnabled = "EyeTrackingEnabled";
        public const string DisableConfigAutoStart = "DisableConfigAutoStart";
        public const string EyeXRegistryRoot = @"SOFTWARE\Tobii\EyeX";
        /// <summary>
        /// Paths begin with the hive's name, e.g. HKEY_CURRENT_USER followed by a backslash and the
        /// settings root, the form Registry.GetValue takes.
        /// </summary>
        public static string CurrentUserSettingsRoot = Registry.CurrentUser.Name + @"\" + EyeXRegistryRoot;
        public static string CommonSettingsRoot = Registry.LocalMachine.Name + @"\" + EyeXRegistryRoot;
        /// <summary>
        /// The trailing backslash lets callers append a per-user subkey name directly.
        /// </summary>
        public static string PerUserSettingsRoot = Registry.LocalMachine.Name + @"\" + EyeXRegistryRoot + @"\PerUser\";
        public static string TobiiSettingsRoot = Registry.LocalMachine.Name + @"\SOFTWARE\Tobii";
    }
}
