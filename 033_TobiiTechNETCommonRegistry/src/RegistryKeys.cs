/*
 * Holds registry path and value names. Relative paths are combined with a hive by callers, while
 * the static full paths begin with a hive name so RegistryHive32Helper's string overloads can
 * parse them.
 */
using Microsoft.Win32;

namespace Tobii.Tech.NETCommon.Registry
{
    public static class RegistryKeys
    {
        public const string TransmitUsageStatisticsRegistryKey = "TransmitUsageData";
        public const string EyeTrackingEnabled = "EyeTrackingEnabled";
        public const string Diagnostics = "Diagnostics";
        public const string UpdaterRegistryKey = @"SOFTWARE\Tobii\TobiiUpdater";
        public const string BundleRegistryKey = @"SOFTWARE\Tobii\TobiiUpdater\EyeXBundle";

        public const string EyeXRegistryRoot = @"SOFTWARE\Tobii\EyeX";
        public const string EyeXDiagnosticsRegistryRoot = @"SOFTWARE\Tobii\EyeX\Diagnostics";
        /// <summary>
        /// Ends with a backslash, unlike the other roots, so appending a name needs no separator.
        /// </summary>
        public const string PerUserEyeXRegistryRoot = @"SOFTWARE\Tobii\EyeX\PerUser\";
        public const string CustomizedConfigAppRegistryKey = @"SOFTWARE\Tobii\EyeX\CustomizedConfigApps";
        public const string WindowsAppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";

        public const string WindowsServicesKey = @"SYSTEM\CurrentControlSet\Services";
        public const string AutoStartKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public const string SettingsRootPath = @"SOFTWARE\Tobii";

        /// <summary>
        /// Static rather than const because they embed the hive names from the Registry class. They
        /// are computed once at type initialization, here giving HKEY_CURRENT_USER followed by
        /// EyeXRegistryRoot.
        /// </summary>
        public static string CurrentUserSettingsRoot = $@"{Microsoft.Win32.Registry.CurrentUser.Name}\{EyeXRegistryRoot}";
        
        public static string CommonSettingsRoot = $@"{Microsoft.Win32.Registry.LocalMachine.Name}\{EyeXRegistryRoot}";

        /// <summary>
        /// Built from CommonSettingsRoot, so this initializer must stay below that field's: static
        /// initializers run in textual order, and reordering them would leave only "\PerUser\".
        /// </summary>
        public static string LocalMachinePerUserSettingsRoot = $@"{CommonSettingsRoot}\PerUser\";

        public static string DiagnosticsRoot = $@"{Microsoft.Win32.Registry.CurrentUser.Name}\{EyeXDiagnosticsRegistryRoot}";
    }
}
