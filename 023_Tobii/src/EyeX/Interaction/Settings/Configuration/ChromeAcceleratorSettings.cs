/*
 * Exposes the Chrome group of user settings as two bools parsed from strings in the shared
 * UserSettings store: Enabled, which can be written, and CreateWindowPanContainer, which is
 * read-only. The constructor subscribes to SettingsUpdated and calls Caliburn's Refresh, which
 * raises PropertyChanged for all properties, so bound views re-read both getters after an update.
 */
using System;
using System.Configuration;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class ChromeAcceleratorSettings : PropertyChangedBase
    {
        // The configuration class
        private readonly UserSettings _userSettings;

        public ChromeAcceleratorSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;

            // The lambda captures this instance and is never detached, so the store keeps this
            // object reachable for as long as the store lives.
            _userSettings.SettingsUpdated += (sender, args) => Refresh();
        }

        #region Chrome Settings

        [Setting("False")]
        public bool Enabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.Chrome.Enabled));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.Chrome.Enabled, value.ToString());
                NotifyOfPropertyChange("Enabled");
            }
        }

        [Setting("False")]
        public bool CreateWindowPanContainer
        {
            get
            {
                // With no setter, this value changes only through the store; the Refresh
                // subscription is what delivers such changes to bindings.
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.Chrome.CreateWindowPanContainer));
            }
        }

        #endregion
    }
}
