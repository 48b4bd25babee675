/*
 * Holds the tuning values of a feature that the attributes tie to head rotation and position
 * capability, a license and battery saver being off. The values are an Enabled flag,
 * mouse-movement and trigger timing thresholds, a cancel key name, and three pairs of pitch and
 * yaw angles in degrees, each pair with a Primary form and a plain form. Every value is kept as
 * text through SettingsBase under its own property name and converted again on each read, so
 * nothing is cached in this object.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;


namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.LowFrequencyHeadRotation | DeviceCapability.HeadPosition)]
    [LicenseConstraint(LicenseGuid = "cb047d77-5af8-4e83-a1a5-c067794e84bf", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [BatterySaverConstraint(BatterySaverStatus = BatterySaverStatus.Off, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    public class WindowsLookToMoveSettings : SettingsBase, IFeatureSettings
    {
        public WindowsLookToMoveSettings(SettingsRoot root) : base(root)
        {

        }

        public WindowsLookToMoveSettings()
            : base(null)
        {
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        [Setting("100")]
        public int MouseMovementThresholdPeriodMilliseconds
        {
            get { return Convert.ToInt32(GetPropertyValue("MouseMovementThresholdPeriodMilliseconds")); }
            // Both sides use the current culture: int.ToString writes the value and
            // Convert.ToInt32 reads it, so the two agree within any one culture.
            set { SetPropertyValue(value.ToString(), "MouseMovementThresholdPeriodMilliseconds"); }
        }

        [Setting("10")]
        public int MouseMovementThreshold
        {
            get { return Convert.ToInt32(GetPropertyValue("MouseMovementThreshold")); }
            set { SetPropertyValue(value.ToString(), "MouseMovementThreshold"); }
        }

        [Setting("Escape")]
        public string CancelKey
        {
            // The key is kept and returned as a raw string, for example "Escape". This class does
            // not check that the text names a real key.
            get { return GetPropertyValue("CancelKey"); }
            set { SetPropertyValue(value, "CancelKey"); }
        }

        /// <summary>
        /// The Primary values pair with the plain ones: pitch 6.6 against 8, yaw 8.0 against 5.4,
        /// and leave-yaw 17.25 against 18.75.
        /// </summary>
        [Setting("6.6")]
        public Double PitchDegreesPrimary
        {
            // Doubles are written and read with the invariant culture, so "6.6" always uses a dot
            // as the decimal separator. A current-culture parse under a culture with a decimal
            // comma would treat the dot as a group separator and read the text as 66.
            get { return Convert.ToDouble(GetPropertyValue("PitchDegreesPrimary"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "PitchDegreesPrimary"); }
        }

        [Setting("8")]
        public Double PitchDegrees
        {
            get { return Convert.ToDouble(GetPropertyValue("PitchDegrees"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "PitchDegrees"); }
        }

        [Setting("17.25")]
        public Double YawLeavePrimaryDegrees
        {
            get { return Convert.ToDouble(GetPropertyValue("YawLeavePrimaryDegrees"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "YawLeavePrimaryDegrees"); }
        }

        [Setting("18.75")]
        public Double YawLeaveDegrees
        {
            get { return Convert.ToDouble(GetPropertyValue("YawLeaveDegrees"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "YawLeaveDegrees"); }
        }

        [Setting("8.0")]
        public Double YawDegreesPrimary
        {
            get { return Convert.ToDouble(GetPropertyValue("YawDegreesPrimary"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "YawDegreesPrimary"); }
        }

        [Setting("5.4")]
        public Double YawDegrees
        {
            get { return Convert.ToDouble(GetPropertyValue("YawDegrees"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "YawDegrees"); }
        }

        [Setting("300")]
        public int TriggerThresholdMilliseconds
        {
            get { return Convert.ToInt32(GetPropertyValue("TriggerThresholdMilliseconds")); }
            // As with the other int settings, Convert.ToInt32 throws FormatException for
            // non-numeric text and OverflowException for values outside the int range, such as
            // "3000000000".
            set { SetPropertyValue(value.ToString(), "TriggerThresholdMilliseconds"); }
        }

        [Setting("False")]
        public bool DisplayErrorPreview
        {
            get { return Convert.ToBoolean(GetPropertyValue("DisplayErrorPreview")); }
            set { SetPropertyValue(value.ToString(), "DisplayErrorPreview"); }
        }
    }
}
