/*
 * Wraps one stored flag, whether two-finger scrolling is on, under the Touchpad.TwoFingerScroll
 * path of UserSettings. The getter converts the stored text with Convert.ToBoolean and the setter
 * writes "True" or "False" back, with no change notification.
 */
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// TwoFingerScrollSettings
    /// </summary>
    public class TwoFingerScrollSettings : PropertyChangedBase
    {
        private readonly UserSettings _userSettings;

        public TwoFingerScrollSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        [Setting("False")]
        public bool TwoFingerScrollEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.TwoFingerScroll.TwoFingerScrollEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.Touchpad.TwoFingerScroll.TwoFingerScrollEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }
    }
}
