/*
 * Persists whether the turn-on-display presence feature is switched on. Availability requires the
 * tracking device's user presence capability and a license check that maps failure to
 * NotAvailable. The flag is kept as "True"/"False" text under "Enabled".
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.UserPresence)]
    [LicenseConstraint(LicenseGuid = "c5653a54-4f76-4736-9f9d-1c395fefd4d3",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class TurnOnDisplaySettings : SettingsBase, IFeatureSettings
    {
        public TurnOnDisplaySettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        { }

        /// <summary>
        /// Besides the "True" default, the attribute gives a secondary key that the settings
        /// framework can associate with this value.
        /// </summary>
        [Setting("True", SecondaryKey = "_presence_turnondisplay_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }
    }
}
