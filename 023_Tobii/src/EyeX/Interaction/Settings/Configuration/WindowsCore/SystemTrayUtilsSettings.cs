using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    /// <summary>
    /// Configuration settings for the System Tray feature of the WindowsCore module.
    /// </summary>
    public class SystemTrayUtilsSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// Off by default and has no constraints.
        /// </summary>
        public SystemTrayUtilsSettings(SettingsRoot settingsRoot) : base(settingsRoot) { }

        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(Enabled));
            }
        }

        /// <summary>
        /// Gets or sets the delay before starting to observe gaze over system tray icons.
        /// </summary>
        /// <value>
        /// Delay in milliseconds.
        /// </value>
        [Setting("50")]
        public int GazeAwareDelay
        {
            // The value is in milliseconds, parsed in the current culture.
            get { return Int32.Parse(GetPropertyValue(nameof(GazeAwareDelay))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(GazeAwareDelay));
            }
        }
    }
}
