/*
 * Exposes the touch-click options under Touchpad.TouchClick in a shared UserSettings store as
 * typed properties. Every property is refreshed at once whenever the store raises SettingsUpdated.
 * Setters write invariant-culture text and raise no per-property notification of their own.
 * AnalogAdjustRadiusInMm and Sensitivity parse invariantly. MouseUpDelay can only be read through
 * this class.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class TouchClickSettings : PropertyChangedBase
    {

        /// <summary>
        /// Shared store; each getter reads it afresh, so values are never cached in this object.
        /// </summary>
        private readonly UserSettings _userSettings;

        public TouchClickSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
            // Refresh raises change notification for all properties, so bound views pick up values
            // updated in the store.
            _userSettings.SettingsUpdated += (sender, args) => Refresh();
        }

        [Setting("True")]
        public bool TouchClickEnabled
        {
            get
            {
                // Convert.ToBoolean accepts "True" or "False" in any letter case and reads null as
                // false. Any other stored text throws FormatException.
                return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.TouchClick.TouchClickEnabled));
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchClick.TouchClickEnabled, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Setting("True")]
        public bool ConcealMouse
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.TouchClick.ConcealMouse));
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchClick.ConcealMouse, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Setting("20")]
        public double AnalogAdjustRadiusInMm
        {
            get
            {
                // Invariant parsing here, matching the invariant text the setter writes, so a
                // stored "20.5" reads back as 20.5 in any culture.
                return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.Touchpad.TouchClick.AnalogAdjustRadiusInMm), CultureInfo.InvariantCulture);
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchClick.AnalogAdjustRadiusInMm, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The attribute text "200" is a whole number, which the double getter returns as 200.0.
        /// </summary>
        [Setting("200")]
        public double DelayAcivationTime
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.Touchpad.TouchClick.DelayAcivationTime));
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchClick.DelayAcivationTime, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Setting("60")]
        public double DeadzoneRadiusInMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.Touchpad.TouchClick.DeadzoneRadiusInMm));
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchClick.DeadzoneRadiusInMm, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Setting("15")]
        public double InnerDeadzoneClampRadius
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.Touchpad.TouchClick.InnerDeadzoneClampRadius));
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchClick.InnerDeadzoneClampRadius, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The value is parsed invariantly, so stored "0.25" reads as a quarter in every culture,
        /// matching what the setter writes.
        /// </summary>
        [Setting("0.25")]
        public double Sensitivity
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.Touchpad.TouchClick.Sensitivity), CultureInfo.InvariantCulture);
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchClick.Sensitivity, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Setting("True")]
        public bool WarpInstantly
        {
            get
            {
                return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Touchpad.TouchClick.WarpInstantly));
            }
            set
            {
                _userSettings.SetSetting(x => x.Touchpad.TouchClick.WarpInstantly, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }


        /// <summary>
        /// This property has no setter, so this class can only read the value.
        /// </summary>
        [Setting("200")]
        public int MouseUpDelay
        {
            get
            {
                // Convert.ToInt32 reads a null stored value as 0, and non-numeric text throws
                // FormatException.
                return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.Touchpad.TouchClick.MouseUpDelay));
            }
        }
    }
}
