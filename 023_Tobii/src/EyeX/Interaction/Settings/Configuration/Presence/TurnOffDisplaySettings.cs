/*
 * Settings for a feature that turns off the display. Like the suspend-workstation settings, they
 * need the Presence capability and a branding constraint that makes them NotAvailable in its false
 * case. The Enabled flag and the integer timeout pass through the SettingsBase string store.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [TrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Presence)]
    [BrandingConfigConstraint(typeof(TurnOffDisplaySettings), FalseValue = ConstraintLevel.NotAvailable)]
    public class TurnOffDisplaySettings : SettingsBase, IFeatureSettings
    {
        public TurnOffDisplaySettings(SettingsRoot settingsRoot) : base(settingsRoot) {}

        /// <summary>
        /// The SecondaryKey gives this flag a second key next to "Enabled".
        /// </summary>
        [Setting("True", SecondaryKey = "_presence_turnoffdisplay_enabled")]
        public bool Enabled { get { return Convert.ToBoolean(GetPropertyValue("Enabled")); } set { SetPropertyValue(value.ToString(), "Enabled"); } }

        [Setting("60")]
        public Int32 TurnOffDisplayTimeoutS
        {
            get { return Convert.ToInt32(GetPropertyValue("TurnOffDisplayTimeoutS")); }
            // The invariant culture keeps the string form fixed, so the default "60" and values
            // written later parse the same way.
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "TurnOffDisplayTimeoutS"); }
        }
    }
}
