using Microsoft.Win32;

namespace Tobii.EyeX.Common.Statistics
{
    /// <summary>
    /// Boolean settings the engine keeps in the registry. Roots are full key names starting with
    /// the hive name, as in RegistryKeys (e.g. RegistryKeys.LocalMachinePerUserSettingsRoot).
    /// </summary>
    public interface IUserSettings
    {
        /// <summary>
        /// Null when the key or value is missing or does not read as a boolean.
        /// </summary>
        bool? TryGetBooleanSetting(string settingsRoot, string name);

        void SetBooleanSetting(string settingsRoot, string name, bool value);

        void DeleteSetting(RegistryHive hive, string subKey, string name);
    }
}
