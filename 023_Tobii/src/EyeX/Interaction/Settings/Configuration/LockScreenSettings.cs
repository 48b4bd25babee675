/*
 * Maps the lock-screen part of the Presence settings in an IUserSettings store to a writable
 * switch and a timeout in seconds. Values are parsed from the store's strings on every read and
 * formatted back on every write. No PropertyChanged is raised and SettingsUpdated is not observed,
 * so views see changes only on a fresh read.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class LockScreenSettings : PropertyChangedBase
    {
        // The settings class
        private readonly IUserSettings _userSettings;

        public LockScreenSettings(IUserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        #region Lock Screen Settings

        [Setting("True")]
        public bool LockScreenEnabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.Presence.LockScreenSettings.LockScreenEnabled));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.Presence.LockScreenSettings.LockScreenEnabled, value.ToString());
            }
        }

        [Setting("30")]
        public int LockScreenTimeoutS
        {
            get
            {
                // Convert.ToInt32 reads the text "30" as 30 and a null string as 0, rather than
                // throwing.
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Presence.LockScreenSettings.LockScreenTimeoutS));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.Presence.LockScreenSettings.LockScreenTimeoutS, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion
    }
}
