/*
 * Reports whether automatic updates are enabled by reading a text value from the current user's
 * registry; anything unexpected counts as disabled.
 */
using Microsoft.Win32;

using Tobii.Cx.Popup.Common.SettingsProviders;

namespace Tobii.ISeries.UpdateNotifier
{
  class SettingsProvider : ISettingsProvider
  {
    private const string UpdateNotifierRegKey           = @"Software\Tobii\I-Series\Update Notifier";
    private const string AutomaticUpdatesEnabledValueName = "AutomaticUpdatesEnabled";

    public bool AutomaticUpdatesEnabled
    {
      get  
      {
        // Stays false when the key is absent, so a missing key means disabled.
        bool isEnabled = false;
        // The using block disposes the key on every path, including the early returns inside it.
        using (RegistryKey updateNotifierKey = Registry.CurrentUser.OpenSubKey(UpdateNotifierRegKey))
        if (updateNotifierKey != null)
        {
          string automaticUpdatesEnabled = updateNotifierKey.GetValue(AutomaticUpdatesEnabledValueName) as string;

          if (string.IsNullOrEmpty(automaticUpdatesEnabled))
            return false;

          // Only text that bool.TryParse accepts, such as "True" in any letter case, can yield
          // true; "1" or "yes" fails parsing and returns false.
          if (!bool.TryParse(automaticUpdatesEnabled, out isEnabled))
            return false;
        }

        return isEnabled;
      }
    }
  }
}
