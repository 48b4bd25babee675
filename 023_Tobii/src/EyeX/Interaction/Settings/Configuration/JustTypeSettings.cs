/*
 * Reads the JustType settings from the shared UserSettings store as read-only properties: three
 * switches parsed as bool and three timing values parsed with int.Parse. Since nothing here
 * writes, values change only through the store. The SettingsUpdated subscription calls Refresh, so
 * bound views re-read every property after each update.
 */
using System;
using System.Configuration;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
	public class JustTypeSettings : PropertyChangedBase
	{
	    // The configuration class
        private readonly UserSettings _userSettings;

        public JustTypeSettings(UserSettings userSettings)
		{
			_userSettings = userSettings;

		    // The lambda captures this instance and is never detached, so the store keeps it
		    // alive.
		    _userSettings.SettingsUpdated += (sender, args) => Refresh();
		}

        #region Just Type Settings

        [Setting("False")]
        public bool Enabled
        {
            get
            {
                // Null reads as false here, which differs from the int getters below, where null
                // throws.
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.JustType.Enabled));
            }
        }

        [Setting("False")]
        public bool EnabledInCortana
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.JustType.EnabledInCortana));
            }
        }

        [Setting("False")]
        public bool EnabledInChromeWebContent
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.JustType.EnabledInChromeWebContent));
            }
        }

        [Setting("2000")]
        public int TimeoutMs
        {
            get
            {
                // int.Parse throws ArgumentNullException for a null string and FormatException for
                // empty or non-numeric text, so an absent value fails here instead of reading as
                // 0.
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.JustType.TimeoutMs));
            }
        }

        [Setting("100")]
        public int FocusTimeMs
        {
            get
            {
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.JustType.FocusTimeMs));
            }
        }

        [Setting("500")]
        public int DelayAfterKeypressMs
        {
            get
            {
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.JustType.DelayAfterKeypressMs));
            }
        }

        #endregion
	}
}
