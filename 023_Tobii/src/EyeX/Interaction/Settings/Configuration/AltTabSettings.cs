/*
 * Exposes the alt-tab feature's options as typed properties over a shared UserSettings store. Each
 * getter reads stored text through a lambda path into WindowsCore.AltTabSettings and converts it.
 * Each setter writes the value back as invariant-culture text, so a value that is written and then
 * read comes back the same. Nothing in this class raises a change notification or listens for
 * store updates.
 */
using System;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class AltTabSettings : PropertyChangedBase
    {
        /// <summary>
        /// Shared store that every property reads and writes directly, so this object caches no
        /// values.
        /// </summary>
        private readonly UserSettings _userSettings;

        public AltTabSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        /// <summary>
        /// Convert.ToBoolean accepts "True" or "False" in any letter case and reads a null value as
        /// false. Any other stored text makes the getter throw FormatException.
        /// </summary>
        [Setting("True")]
        public bool AltTabFeatureEnabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.AltTabSettings.AltTabFeatureEnabled));
            }
            set
            {
                _userSettings.SetSetting(x => x.WindowsCore.AltTabSettings.AltTabFeatureEnabled, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }


        /// <summary>
        /// int.Parse turns the stored text, such as "1500", into 1500. A null value or text that is
        /// not a whole number throws instead of falling back to a default.
        /// </summary>
        [Setting("1500")]
        public int ResumeChangeFocusTime
        {
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.AltTabSettings.ResumeChangeFocusTime)); }
            set { _userSettings.SetSetting(x => x.WindowsCore.AltTabSettings.ResumeChangeFocusTime, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        [Setting("25")]
        public int AltTabFeatureDelayTime
        {
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.AltTabSettings.AltTabFeatureDelayTime)); }
            set { _userSettings.SetSetting(x => x.WindowsCore.AltTabSettings.AltTabFeatureDelayTime, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        [Setting("300")]
        public int AltTabFeatureGazeStartDelayTime
        {
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.AltTabSettings.AltTabFeatureGazeStartDelayTime)); }
            set { _userSettings.SetSetting(x => x.WindowsCore.AltTabSettings.AltTabFeatureGazeStartDelayTime, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        [Setting("True")]
        public bool WindowsHighlightsEnabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.AltTabSettings.WindowsHighlightsEnabled));
            }
            set
            {
                _userSettings.SetSetting(x => x.WindowsCore.AltTabSettings.WindowsHighlightsEnabled, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
