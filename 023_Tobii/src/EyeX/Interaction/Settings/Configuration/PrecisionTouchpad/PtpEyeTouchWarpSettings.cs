/*
 * Holds the eye-touch warp feature's settings: an enable flag, a millisecond threshold, two
 * smoothing filter alpha bounds and a pixel cut distance. Each property reads stored text through
 * a Convert call and writes InvariantCulture text on the SettingsRoot given to the constructor.
 * Availability needs a license and the same gaze, head rotation and head position capabilities
 * that PrecisionTouchpadSettings declares.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad
{
    [LicenseConstraint(LicenseGuid = "b0d94663-a4a8-44f8-96fa-9c3b8c86ed77", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze | DeviceCapability.LowFrequencyHeadRotation | DeviceCapability.HeadPosition)]
    public class PtpEyeTouchWarpSettings : SettingsBase, IFeatureSettings
    {
        public PtpEyeTouchWarpSettings(SettingsRoot root)
            : base(root)
        {
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        [Setting("200")]
        public int LastGazePointThresholdMs
        {
            // Convert.ToInt32 without a provider uses the current culture. The Setting string
            // "200" has no separators, so it parses the same everywhere.
            get { return Convert.ToInt32(GetPropertyValue("LastGazePointThresholdMs")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "LastGazePointThresholdMs"); }
        }

        [Setting("0.07")]
        public double SmoothingFilterMinAlphaValue
        {
            // Both alpha bounds are parsed with InvariantCulture, so "0.07" and "0.25" read back
            // as 0.07 and 0.25 whatever the machine's decimal separator.
            get { return Convert.ToDouble(GetPropertyValue("SmoothingFilterMinAlphaValue"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "SmoothingFilterMinAlphaValue"); }
        }

        [Setting("0.25")]
        public double SmoothingFilterMaxAlphaValue
        {
            get { return Convert.ToDouble(GetPropertyValue("SmoothingFilterMaxAlphaValue"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "SmoothingFilterMaxAlphaValue"); }
        }

        /// <summary>
        /// The value is declared uint and read back through Convert.ToUInt32, so any value the
        /// setter accepts reads back without throwing.
        /// </summary>
        [Setting("150")]
        public uint SmoothingFilterCutDistanceInPixels
        {
            get { return Convert.ToUInt32(GetPropertyValue("SmoothingFilterCutDistanceInPixels")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "SmoothingFilterCutDistanceInPixels"); }
        }
    }
}
