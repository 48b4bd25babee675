/*
 * Reads and writes boolean settings as values under LocalMachinePerUserSettingsRoot, reached
 * through RegistryHive32Helper's full-path parsing in the 32-bit view. The setter writes values in
 * a form the getter parses back.
 */
using System;
using Microsoft.Win32;


namespace Tobii.Tech.NETCommon.Registry
{
    public class PerUserSettingsHelper : IPerUserSettingsHelper
    {
        public bool? GetPerUserBooleanSetting(string setting)
        {
            string value = null;
            using (var registryHelper = RegistryHive32Helper.OpenSubKey(RegistryKeys.LocalMachinePerUserSettingsRoot))
            {
                // Null when the key is missing, the value is absent, or the value isn't a string;
                // bool.TryParse then fails and the method returns null.
                value = registryHelper?.GetValue(setting, null) as string;
            }
            if (bool.TryParse(value, out bool converted))
            {
                return converted;
            }
            return null;
        }

        public void SetPerUserBooleanSetting(string setting, bool value)
        {
            using (var registryHelper = RegistryHive32Helper.CreateSubKey(RegistryKeys.LocalMachinePerUserSettingsRoot))
            {
                if (registryHelper == null)
                {
                    throw new InvalidOperationException($"Could not create {RegistryKeys.LocalMachinePerUserSettingsRoot} to set value {setting} to {value}");
                }

                // SetValue stores a bool as the string "True" or "False", which bool.TryParse in
                // the getter reads back without regard to case.
                registryHelper.SetValue(setting, value);
            }
        }
    }
}
