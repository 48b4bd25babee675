/*
 * Exposes the touchpad pinch options under Touchpad.TouchpadPinch in a shared UserSettings store
 * as typed properties. All of them are refreshed whenever the store raises SettingsUpdated.
 */
using System;
using System.Configuration;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class TouchpadPinchSettings : PropertyChangedBase
    {

        private readonly UserSettings _userSettings;

        public TouchpadPinchSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
            // Refresh raises change notification for every property, since the setters here raise
            // none themselves.
            _userSettings.SettingsUpdated += (sender, args) => Refresh();
        }



        [Setting("True")]
        public bool TouchpadPinchEnabled
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.TouchpadPinch.TouchpadPinchEnabled));
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchpadPinch.TouchpadPinchEnabled, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Setting("20")]
        public int MouseWheelMultiplier
        {
            get
            {
                // Convert.ToInt32 reads a null stored value as 0 and throws FormatException on
                // non-numeric text. The number is returned as stored, with no scaling applied
                // here.
                return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.Touchpad.TouchpadPinch.MouseWheelMultiplier));
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchpadPinch.MouseWheelMultiplier, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
