/*
 * Settings for a feature that suspends the workstation. They are exposed only when the device has
 * the Presence capability and are further limited by a branding constraint that marks them
 * NotAvailable in its false case. Both properties turn typed values into strings for the
 * SettingsBase property store and parse them back on read.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [TrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Presence)]
    [BrandingConfigConstraint(typeof(SuspendWorkstationSettings), FalseValue = ConstraintLevel.NotAvailable)]
    public class SuspendWorkstationSettings : SettingsBase, IFeatureSettings
    {
        public SuspendWorkstationSettings(SettingsRoot settingsRoot) : base(settingsRoot) {}

        /// <summary>
        /// The extra SecondaryKey names one more key for this setting, beside the property name
        /// used in the get and set calls.
        /// </summary>
        [Setting("True", SecondaryKey = "_presence_suspendworkstation_enabled")]
        public bool Enabled { get { return Convert.ToBoolean(GetPropertyValue("Enabled")); } set { SetPropertyValue(value.ToString(), "Enabled"); } }

        /// <summary>
        /// The getter parses the default "180" to 180 when nothing else has been stored.
        /// </summary>
        [Setting("180")]
        public Int32 SuspendWorkstationTimeoutS
        {
            get { return Convert.ToInt32(GetPropertyValue("SuspendWorkstationTimeoutS")); }
            // The invariant culture keeps the stored digits in one fixed format whatever the
            // user's locale.
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "SuspendWorkstationTimeoutS"); }
        }
    }
}
