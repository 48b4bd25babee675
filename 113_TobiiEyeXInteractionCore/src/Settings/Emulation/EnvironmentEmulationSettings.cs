/*
 * Declares emulated environment values: a Windows version, a touchpad driver version, a Windows
 * Hello state and a keyboard light config. Each is stored as a string and parsed on read, and any
 * text that does not parse, including an empty string, gives null. Setters store value.ToString().
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Settings.Emulation
{
    public class EnvironmentEmulationSettings : SettingsBase
    {
        public EnvironmentEmulationSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        [EmulatedSetting("", Description = "Emulates current Windows version. Doesn't emulate when empty string.")]
        public WindowsVersionEnum? WindowsVersion
        {
            get
            {
                WindowsVersionEnum value;
                // Enum.TryParse matches member names case-sensitively and also accepts numeric
                // text, so a number can yield a value that no member has.
                if (Enum.TryParse(GetPropertyValue(), out value))
                {
                    return value;
                }

                return null;
            }

            // A null value is written as an empty string, which reads back as null.
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        ///     Sets the Synaptics Touchpad driver version for emulation.
        /// </summary>
        [EmulatedSetting("")]
        public Version SynapticsTouchpadDriverVersion
        {
            get
            {
                Version value;
                if (Version.TryParse(GetPropertyValue(), out value))
                {
                    return value;
                }

                return null;
            }
            // Version.ToString writes only the components that were set, so a value parsed from
            // "10.2" is stored back as "10.2".
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("")]
        public WindowsHelloState? WindowsHelloState
        {
            get
            {
                WindowsHelloState state;
                // The local is named after its enum type. It parses the same way as
                // WindowsVersion.
                if (Enum.TryParse(GetPropertyValue(), out state))
                {
                    return state;
                }

                return null;
            }
            set { SetPropertyValue(value.ToString()); }
        }

        [EmulatedSetting("", Description = "Emulates if keyboardlight available/unavailable. Doesn't emulate when empty string.")]
        public KeyboardLightConfig? KeyboardLightState
        {
            get
            {
                KeyboardLightConfig config;

                // Any text that is not a KeyboardLightConfig member name or number falls through
                // to null.
                if (Enum.TryParse(GetPropertyValue(), out config))
                {
                    return config;
                }

                return null;
            }

            set { SetPropertyValue(value.ToString()); }
        }
    }
}
