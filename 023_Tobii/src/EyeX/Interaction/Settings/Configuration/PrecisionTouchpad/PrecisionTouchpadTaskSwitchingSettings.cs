/*
 * Holds the task switching feature's single enable flag as text on the SettingsRoot passed in.
 * Unlike the scroll and warp features, its Setting attribute gives no SecondaryKey. Availability
 * depends on a license constraint and gaze capability.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad
{
    [LicenseConstraint(LicenseGuid = "7f7ae9bc-f860-47cb-9490-07669980996d", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    public class PrecisionTouchpadTaskSwitchingSettings : SettingsBase, IFeatureSettings
    {
        public PrecisionTouchpadTaskSwitchingSettings(SettingsRoot root)
            : base(root)
        {
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }
    }
}
