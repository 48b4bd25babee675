/*
 * Exposes two writable switches from the GenericScrolling settings, each stored as the text "True"
 * or "False" in the shared UserSettings store. The class does not observe SettingsUpdated and its
 * setters raise no PropertyChanged, so bound views see new values only on a fresh read.
 */
using System;
using System.Configuration;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class GenericScrollingSettings : PropertyChangedBase
	{
        // The configuration class
        private readonly UserSettings _userSettings;

        public GenericScrollingSettings(UserSettings userSettings)
		{
			_userSettings = userSettings;
		}

		#region Generic Scrolling Settings

        [Setting("True")]
        public bool Enabled
        {
            get
            {
                // A null stored string reads as false; other text that is not "True" or "False" in
                // any letter case throws FormatException.
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.GenericScrolling.Enabled));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.GenericScrolling.Enabled, value.ToString());
            }
        }

        [Setting("False")]
        public bool ShowOverlay
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.GenericScrolling.ShowOverlay));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.GenericScrolling.ShowOverlay, value.ToString());
            }
        }

		#endregion
	}
}
