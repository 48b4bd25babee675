/*
 * Exposes the action-center group of user settings as typed properties for data binding. Each
 * getter asks the shared UserSettings store for the string at one path under
 * WindowsCore.ActionCenterSettings and parses it to bool or int. Each setter formats the value
 * back to text and writes it to the same path. The class keeps no copy of any value, so every read
 * reflects whatever the store holds at that moment. Only DismissTimeout and ReadTimeout raise
 * PropertyChanged when set, and nothing here observes SettingsUpdated, so other bound properties
 * change in a view only when it reads them again.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
	public class ActionCenterSettings : PropertyChangedBase
	{
	    // The configuration class
        private readonly UserSettings _userSettings;

        public ActionCenterSettings(UserSettings userSettings)
		{
			// Stored as given with no check; a null argument only shows up as a
			// NullReferenceException on the first property access.
			_userSettings = userSettings;
		}

        #region Action Center Settings

        /// <summary>
        /// The attribute argument uses the same text form the setter writes, since bool.ToString
        /// gives "True" or "False".
        /// </summary>
        [Setting("False")]
        public bool ActionCenterDismissEnabled
        {
            get
            {
                // Convert.ToBoolean accepts "True" or "False" in any letter case with surrounding
                // whitespace and returns false for a null string. Any other text, such as "1",
                // throws FormatException.
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterDismissEnabled));
            }
            set 
            { 
                // InvariantCulture changes nothing for bool; the stored text is always "True" or
                // "False", which the getter parses back.
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterDismissEnabled, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("100")]
        public int ActionCenterDismissInflateWidthAreaPx
        {
            get
            {
                // int.Parse throws for a null, empty or non-numeric string, so an absent value
                // fails here instead of reading as 0; the text "100" reads as 100.
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterDismissInflateWidthAreaPx));
            }

            set
            {
                // Formatting with InvariantCulture keeps the stored digits independent of the
                // user's regional settings; 100 is written as "100".
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterDismissInflateWidthAreaPx, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("50")]
        public int ActionCenterDismissInflateHeigthAreaPx
        {
            get
            {
                // The path spells the member "Heigth", and the lambda must keep that spelling to
                // reach the same stored value.
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterDismissInflateHeigthAreaPx));
            }

            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterDismissInflateHeigthAreaPx, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("False")]
        public bool ActionCenterNotificationDismissEnabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterNotificationDismissEnabled));
            }
            set 
            { 
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterNotificationDismissEnabled, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("50")]
        public int ActionCenterNotificationDismissInflateWidthAreaPx
        {
            get
            {
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterNotificationDismissInflateWidthAreaPx));
            }

            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterNotificationDismissInflateWidthAreaPx, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("20")]
        public int ActionCenterNotificationDismissInflateHeigthAreaPx
        {
            get
            {
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterNotificationDismissInflateHeigthAreaPx));
            }

            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterNotificationDismissInflateHeigthAreaPx, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("False")]
        public bool ActionCenterFocusEnabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterFocusEnabled));
            }
            set 
            { 
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterFocusEnabled, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("150")]
        public int ActionCenterFocusGazeAwareDelay
        {
            get
            {
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterFocusGazeAwareDelay));
            }

            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ActionCenterFocusGazeAwareDelay, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("1500")]
        public int IgnoreFocusGazeAfterKeyboardDelay
        {
            get
            {
                return int.Parse(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.IgnoreFocusGazeAfterKeyboardDelay));
            }

            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.IgnoreFocusGazeAfterKeyboardDelay, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("1000")]
        public int DismissTimeout
        {
            get
            {
                // Convert.ToInt32 differs from the int.Parse calls above: a null string yields 0
                // instead of throwing, while non-numeric text still throws FormatException.
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.DismissTimeout));
            }

            set
            {
                // Formats with the current culture, unlike the earlier setters in this class that
                // pass InvariantCulture.
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.DismissTimeout, value.ToString());
                // The property name is passed as a string literal, so renaming the property also
                // requires changing this text.
                NotifyOfPropertyChange("DismissTimeout");
            }
        }

        [Setting("500")]
        public int ReadTimeout
        {
            get
            {
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ReadTimeout));
            }

            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.WindowsCore.ActionCenterSettings.ReadTimeout, value.ToString());
                // Same notification pattern as DismissTimeout: write to the store first, then
                // raise PropertyChanged under the literal name.
                NotifyOfPropertyChange("ReadTimeout");
            }
        }

        #endregion
	}
}
