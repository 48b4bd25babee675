/*
 * Holds the touchpad warp feature's enable flag and four integer timing and radius values, each
 * stored as text on the shared SettingsRoot. Getters parse with Convert.ToInt32 or
 * Convert.ToBoolean, and setters write InvariantCulture text, so a written value reads back
 * unchanged. Availability depends on a license constraint and gaze capability.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad
{
    [LicenseConstraint(LicenseGuid = "0a7590cd-bd81-4e4f-8d42-96dd30f3c587", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    public class PrecisionTouchpadWarpSettings : SettingsBase, IFeatureSettings
    {
        public PrecisionTouchpadWarpSettings(SettingsRoot root)
            : base(root)
        {
        }

        /// <summary>
        /// The enable flag carries a SecondaryKey, as the scroll feature's does.
        /// </summary>
        [Setting("True", SecondaryKey = "_ptptouchpad_warp_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        [Setting("400")]
        public int OneFingerHeldDurationThresholdMs
        {
            get { return Convert.ToInt32(GetPropertyValue("OneFingerHeldDurationThresholdMs")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "OneFingerHeldDurationThresholdMs"); }
        }

        [Setting("200")]
        public int ExtraDistanceBasedDelayMs
        {
            get { return Convert.ToInt32(GetPropertyValue("ExtraDistanceBasedDelayMs")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ExtraDistanceBasedDelayMs"); }
        }

        /// <summary>
        /// The Setting strings "60" here and "15" for MaxDelayRadiusMm parse as whole millimetres.
        /// A fractional string would make Convert.ToInt32 throw FormatException.
        /// </summary>
        [Setting("60")]
        public int MinDelayRadiusMm
        {
            get { return Convert.ToInt32(GetPropertyValue("MinDelayRadiusMm")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MinDelayRadiusMm"); }
        }

        [Setting("15")]
        public int MaxDelayRadiusMm
        {
            get { return Convert.ToInt32(GetPropertyValue("MaxDelayRadiusMm")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MaxDelayRadiusMm"); }
        }
    }
}
