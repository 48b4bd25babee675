/*
 * Settings for a keep-awake feature that has no required tracking device capability and one
 * Enabled flag, kept as a string in the SettingsBase store and defaulting to "True".
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [TrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.None)]
    public class KeepAwakeSettings : SettingsBase, IFeatureSettings
    {
        public KeepAwakeSettings(SettingsRoot settingsRoot) : base(settingsRoot) {}

        [Setting("True")]
        public bool Enabled { get { return Convert.ToBoolean(GetPropertyValue("Enabled")); } set { SetPropertyValue(value.ToString(), "Enabled"); } }
    }
}
