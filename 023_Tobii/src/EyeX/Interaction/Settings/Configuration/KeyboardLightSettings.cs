/*
 * Exposes the KeyboardLight.Enabled switch from an IUserSettings store as a writable bool, stored
 * as "True" or "False". The class subscribes to SettingsUpdated through the interface, and Refresh
 * then raises PropertyChanged for all properties, so bound views pick up changes made in the
 * store.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class KeyboardLightSettings : PropertyChangedBase
    {
        // The settings class
        private readonly IUserSettings _userSettings;

        public KeyboardLightSettings(IUserSettings userSettings)
        {
            _userSettings = userSettings;
            _userSettings.SettingsUpdated += (sender, args) => Refresh();
        }

        #region Keyboard light Settings

        [Setting("False")]
        public bool Enabled
        {
            get
            {
                // A null stored string reads as false.
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.KeyboardLight.Enabled));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.KeyboardLight.Enabled, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
