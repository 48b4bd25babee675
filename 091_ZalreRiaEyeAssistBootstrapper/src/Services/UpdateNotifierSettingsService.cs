/*
 * Stores the automatic-updates flag under a fixed HKLM key, creating the key if it is absent,
 * which needs write access to HKLM. If the key can't be obtained as a non-null value, nothing is
 * written. SetValue with a bool stores it as the string "True" or "False".
 */
using Microsoft.Win32;

namespace ZalreRia.EyeAssist.Bootstrapper.Services
{
    public class UpdateNotifierSettingsService
    {
        private const string AutomaticUpdatesEnabledValueName = "AutomaticUpdatesEnabled";
        private const string UpdateNotifierRegistrySubKey = @"Software\Tobii\Update Notifier";

        public void SetAutomaticUpdatesEnabled(bool isEnabled)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(UpdateNotifierRegistrySubKey))
            {
                if (key != null)
                {
                    key.SetValue(AutomaticUpdatesEnabledValueName, isEnabled);
                }
            }
        }
    }
}
