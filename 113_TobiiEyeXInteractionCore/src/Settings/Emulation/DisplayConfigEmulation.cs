/*
 * Declares emulated display configuration values kept as strings through SettingsBase. Each getter
 * maps a missing or empty string to null, and the typed getters then parse the text, giving null
 * when it does not parse. Setters store value.ToString(). Unlike the device settings, these
 * properties are not virtual.
 */
using System;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Settings.Emulation
{
    public class DisplayConfigEmulation : SettingsBase
    {
        public DisplayConfigEmulation(SettingsRoot settingsRoot) : base(settingsRoot) { }
        /// <summary>
        /// Passes a null root to SettingsBase.
        /// </summary>
        public DisplayConfigEmulation() : base(null) { }

        [EmulatedSetting("")]
        public bool? IsDisplayDuplicated
        {
            get
            {
                string displayDuplicatedString = GetPropertyValue();
                if (string.IsNullOrEmpty(displayDuplicatedString))
                {
                    return null;
                }

                bool returnValue;
                // For example, "True" gives true and "yes" gives null.
                if (bool.TryParse(displayDuplicatedString, out returnValue))
                {
                    return returnValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                SetPropertyValue(value.ToString());
            }
        }

        /// <summary>
        /// Enable emulation of number of physical monitors. 
        /// </summary>
        [EmulatedSetting("")]
        public int? NumberOfPhysicalMonitors
        {
            get
            {
                string valueString = GetPropertyValue();
                if (string.IsNullOrEmpty(valueString))
                {
                    return null;
                }

                int returnValue;
                // "2" gives 2, while "2.0" or "two" give null. Negative text such as "-1" parses
                // and is returned unchanged.
                if (int.TryParse(valueString, out returnValue))
                {
                    return returnValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // A null value becomes an empty string, which the getter turns back into null.
                SetPropertyValue(value.ToString());
            }
        }

        /// <summary>
        /// Hardware id of supported Screen pad monitor in the emulation.
        /// </summary>
        [EmulatedSetting("")]
        public string SupportedScreenpadHardwareId
        {
            get
            {
                string propertyValue = GetPropertyValue();
                // An empty stored string comes back as null, so a caller sees either null or a
                // non-empty id.
                if (!string.IsNullOrEmpty(propertyValue))
                {
                    return propertyValue;
                }

                return null;
            }
            set
            {
                SetPropertyValue(value.ToString());
            }
        }

        /// <summary>
        /// Is any monitor in the emulation supports WMI brightness
        /// </summary>
        [EmulatedSetting("")]
        public Boolean? AnyMonitorSupportsWmiBrightness
        {
            get
            {
                string valueString = GetPropertyValue();

                if (String.IsNullOrEmpty(valueString))
                {
                    return null;
                }

                Boolean returnValue;
                // Parses the same way as IsDisplayDuplicated: the text must be a boolean word, and
                // anything else gives null.
                if (Boolean.TryParse(valueString, out returnValue))
                {
                    return returnValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                SetPropertyValue(value.ToString());
            }
        }
    }
}
