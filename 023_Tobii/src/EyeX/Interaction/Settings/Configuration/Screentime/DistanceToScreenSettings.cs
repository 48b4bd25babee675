/*
 * Holds three stored settings for a screen-distance feature, each kept as a string under a fixed
 * key through SettingsBase, with class attributes that gate the feature on a license (failure maps
 * to NotAvailable) and on the LowFrequencyHeadPosition device capability.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Screentime
{
    [LicenseConstraint(LicenseGuid = "3aa9f057-f06e-4f82-a071-b8000a0bc90d", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.LowFrequencyHeadPosition)]
    public class DistanceToScreenSettings : SettingsBase, IFeatureSettings
    {
        public DistanceToScreenSettings(SettingsRoot root) : base(root) { }
        public DistanceToScreenSettings() : base(null) { }

        /// <summary>
        /// Reads use Convert.ToBoolean, which accepts "True" or "False" in any letter case, returns
        /// false for a null string and throws FormatException on other text. Writes store
        /// bool.ToString(), which is "True" or "False".
        /// </summary>
        [Setting("True")]
        public Boolean Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 when the stored string is null, and throws FormatException or
        /// OverflowException for text that is not a valid Int32.
        /// </summary>
        [Setting("1000")]
        public Int32 ResamplingPeriodMilliseconds
        {
            get { return Convert.ToInt32(GetPropertyValue("ResamplingPeriodMilliseconds")); }
            set { SetPropertyValue(value.ToString(), "ResamplingPeriodMilliseconds"); }
        }

        /// <summary>
        /// The name carries no unit. The default string "86400000" still fits in an Int32, whose
        /// maximum is 2147483647.
        /// </summary>
        [Setting("86400000")]
        public Int32 AggregatedValuePeriod
        {
            get { return Convert.ToInt32(GetPropertyValue("AggregatedValuePeriod")); }
            set { SetPropertyValue(value.ToString(), "AggregatedValuePeriod"); }
        }
    }
}
