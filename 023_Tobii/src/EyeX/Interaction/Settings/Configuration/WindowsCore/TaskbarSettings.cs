using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Configuration settings for the Taskbar feature of the WindowsCore module.
    /// </summary>
    [WindowsVersionConstraint(WindowsMinVersion =
        WindowsVersionEnum.Win8_1)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    public class TaskbarSettings : SettingsBase, IFeatureSettings
    {
        public TaskbarSettings(SettingsRoot settingsRoot) : base(settingsRoot) { }

        /// <summary>
        /// Gets or sets a value indicating whether the Taskbar feature is running when the
        /// WindowsCore module is active.
        /// </summary>
        [Setting("True")]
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
        /// Gets or sets the interval for updating the state of the taskbar when new apps are
        /// pinned, etc.
        /// </summary>
        [Setting("1000")]
        public int InvalidationFrequencyMs
        {
            // The value is in milliseconds; with the default of 1000 the taskbar is refreshed at
            // most once a second.
            get { return Int32.Parse(GetPropertyValue(nameof(InvalidationFrequencyMs))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(InvalidationFrequencyMs));
            }
        }
    }
}
