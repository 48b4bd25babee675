using Microsoft.Win32;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Common.Statistics
{
    /// <summary>
    /// Reads and writes the engine's boolean settings in the 32-bit registry view, stored as the
    /// strings "True"/"False" like PerUserSettingsHelper does.
    /// </summary>
    public class UserSettings : IUserSettings
    {
        public bool? TryGetBooleanSetting(string settingsRoot, string name)
        {
            using (var key = RegistryHive32Helper.OpenSubKey(settingsRoot))
            {
                var value = key?.GetValue(name, null);
                if (value is int number)
                {
                    return number != 0;
                }
                return bool.TryParse(value as string, out bool converted) ? converted : (bool?)null;
            }
        }

        public void SetBooleanSetting(string settingsRoot, string name, bool value)
        {
            using (var key = RegistryHive32Helper.CreateSubKey(settingsRoot))
            {
                key.SetValue(name, value);
            }
        }

        public void DeleteSetting(RegistryHive hive, string subKey, string name)
        {
            using (var key = RegistryHive32Helper.OpenSubKey(hive, subKey, true))
            {
                key?.DeleteValue(name, false);
            }
        }
    }
}
