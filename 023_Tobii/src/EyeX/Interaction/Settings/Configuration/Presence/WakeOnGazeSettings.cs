/*
 * Persists the wake-on-gaze switch. The user presence capability, the device's wake-on-gaze option
 * and a license are all checked. A failing device option or license makes the feature NotAvailable
 * rather than just disabled. The flag is kept as text under "Enabled".
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.UserPresence)]
    [TrackingDeviceOptionsConstraint(DeviceOptions = DeviceOptions.SupportsWakeOnGaze,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [LicenseConstraint(LicenseGuid = "afb373e8-6d08-49ef-b539-2ee97a78fa86",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class WakeOnGazeSettings : SettingsBase, IFeatureSettings
    {
        public WakeOnGazeSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        { }

        /// <summary>
        /// Unlike the other presence switches, this one defaults to off until it is set.
        /// </summary>
        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }
    }
}
