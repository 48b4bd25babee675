/*
 * Holds the touchpad scroll feature's settings as text on a shared SettingsRoot. Each getter
 * converts the stored text with a Convert call, and each setter writes text formatted with
 * InvariantCulture. Two class attributes declare availability: a license constraint and a gaze
 * capability constraint.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad
{
    [LicenseConstraint(LicenseGuid = "45939aca-9965-4d47-a6f4-4ad0c4c25911", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    public class PrecisionTouchpadScrollSettings : SettingsBase, IFeatureSettings
    {
        public PrecisionTouchpadScrollSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        {
        }

        [Setting("True", SecondaryKey = "_ptptouchpad_scroll_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            // bool.ToString ignores the provider and writes "True" or "False", which
            // Convert.ToBoolean parses back case-insensitively.
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        [Setting("1.1")]
        public double TwoFingerDragDistanceThresholdMm
        {
            // Parsing with InvariantCulture matches the setter, so "1.1" reads back as 1.1 even
            // where the current culture uses a comma as the decimal separator.
            get { return Convert.ToDouble(GetPropertyValue("TwoFingerDragDistanceThresholdMm"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "TwoFingerDragDistanceThresholdMm"); }
        }

        [Setting("380")]
        public int TwoFingerDragVelocityThreshold
        {
            get { return Convert.ToInt32(GetPropertyValue("TwoFingerDragVelocityThreshold")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "TwoFingerDragVelocityThreshold"); }
        }
    }
}
