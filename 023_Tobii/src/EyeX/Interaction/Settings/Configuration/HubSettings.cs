/*
 * Wraps the single HubSettings.SimulateServerStates switch from the shared UserSettings store as a
 * bindable bool. The constructor subscribes to SettingsUpdated and calls Caliburn's Refresh, so
 * bound views re-read the value whenever the store reports an update.
 */
using System;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class HubSettings : PropertyChangedBase
    {
        // The configuration class
        private readonly UserSettings _userSettings;

        public HubSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;

            _userSettings.SettingsUpdated += (sender, args) => Refresh();
        }

        [Setting("False")]
        public bool SimulateServerStates
        {
            get
            {
                // A null stored string reads as false.
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.HubSettings.SimulateServerStates));
            }

            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.HubSettings.SimulateServerStates, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
