/*
 * Maps the dim-screen part of the Presence settings to typed properties, reading and writing
 * strings in an IUserSettings store through a path lambda. The switch and the three timeout and
 * fade values can be read and written. The profile-name timings and the welcome threshold are
 * read-only here. No value is cached and no PropertyChanged is raised, so a bound view sees a
 * change only when it reads the property again. Each getter returns the stored integer as is, with
 * no conversion between the S and Ms units the names carry.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class DimScreenSettings : PropertyChangedBase
    {
        // The settings class
        private readonly IUserSettings _userSettings;

        public DimScreenSettings(IUserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        #region Dim screen Settings

        [Setting("True")]
        public bool DimScreenEnabled
        {
            get
            {
                // A null stored string reads as false. Text other than "True" or "False" (in any
                // letter case) throws FormatException.
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenEnabled));
            }
            set
            {
                // bool.ToString writes "True" or "False", the forms the getter parses back.
                _userSettings.SetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenEnabled, value.ToString());
            }
        }

        [Setting("15")]
        public int DimScreenTimeoutS
        {
            get
            {
                // Convert.ToInt32 returns 0 for a null string, so an absent value reads as a zero
                // timeout rather than throwing. Non-numeric text throws FormatException.
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenTimeoutS));
            }
            set
            {
                // Written with InvariantCulture and read with the current culture; plain digits
                // such as "15" read back as 15 either way.
                _userSettings.SetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenTimeoutS, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("5000")]
        public int DimScreenFadeInTimeMs
        {
            get
            {
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenFadeInTimeMs));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenFadeInTimeMs, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("200")]
        public int DimScreenFadeOutTimeMs
        {
            get
            {
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenFadeOutTimeMs));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenFadeOutTimeMs, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Read-only here. This and the following profile-name values change only through the
        /// store.
        /// </summary>
        [Setting("1000")]
        public int DimScreenProfileNameFadeInTimeMs
        {
            get
            {
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenProfileNameFadeInTimeMs));
            }
        }

        [Setting("2000")]
        public int DimScreenProfileNameStayTimeMs
        {
            get
            {
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenProfileNameStayTimeMs));
            }
        }

        [Setting("2000")]
        public int DimScreenProfileNameFadeOutTimeMs
        {
            get
            {
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenProfileNameFadeOutTimeMs));
            }
        }

        [Setting("300")]
        public int DimScreenProfileNameWelcomeThresholdTimeS
        {
            get
            {
                // The text "300" reads as 300; like the other Convert.ToInt32 getters, a null
                // string reads as 0.
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Presence.DimScreenSettings.DimScreenProfileNameWelcomeThresholdTimeS));
            }
        }

        #endregion
    }
}
