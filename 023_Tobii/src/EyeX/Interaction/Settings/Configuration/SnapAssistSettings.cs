/*
 * Exposes the snap-assist options as typed properties over a shared UserSettings store. It has the
 * same shape as AltTabSettings but reads and writes paths under WindowsCore.SnapAssistSettings.
 * Getters convert stored text with Convert.ToBoolean or int.Parse, and setters write
 * invariant-culture text. No change notification is raised here and no store updates are observed.
 */
using System;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class SnapAssistSettings : PropertyChangedBase
    {
        /// <summary>
        /// Shared store that every property reads and writes directly; no value is cached here.
        /// </summary>
        private readonly UserSettings _userSettings;

        public SnapAssistSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        /// <summary>
        /// Convert.ToBoolean accepts "True" or "False" in any letter case and reads null as false.
        /// Any other text throws FormatException.
        /// </summary>
        [Setting("True")]
        public bool SnapAssistFeatureEnabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.SnapAssistSettings.SnapAssistFeatureEnabled));
            }
            set
            {
                _userSettings.SetSetting(x => x.WindowsCore.SnapAssistSettings.SnapAssistFeatureEnabled, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// int.Parse turns stored "200" into 200. A null value or non-integer text throws rather
        /// than falling back.
        /// </summary>
        [Setting("200")]
        public int SnapAssistFeatureDelayTime
        {
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.SnapAssistSettings.SnapAssistFeatureDelayTime)); }
            set { _userSettings.SetSetting(x => x.WindowsCore.SnapAssistSettings.SnapAssistFeatureDelayTime, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        [Setting("300")]
        public int SnapAssistFeatureGazeStartDelayTime
        {
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.SnapAssistSettings.SnapAssistFeatureGazeStartDelayTime)); }
            set { _userSettings.SetSetting(x => x.WindowsCore.SnapAssistSettings.SnapAssistFeatureGazeStartDelayTime, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        [Setting("True")]
        public bool WindowsHighlightsEnabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.SnapAssistSettings.WindowsHighlightsEnabled));
            }
            set
            {
                _userSettings.SetSetting(x => x.WindowsCore.SnapAssistSettings.WindowsHighlightsEnabled, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Setting("1500")]
        public int ResumeChangeFocusTime
        {
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.SnapAssistSettings.ResumeChangeFocusTime)); }
            set { _userSettings.SetSetting(x => x.WindowsCore.SnapAssistSettings.ResumeChangeFocusTime, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

    }
}
