/*
 * Holds the settings of a VCam collaboration feature: on/off flags, two animation times in
 * milliseconds, a zoom factor, a lowest-intensity factor and a fade-towards-black flag. Each value
 * is stored as a string under a fixed key. The two double settings are converted with the
 * invariant culture, so the stored text keeps a dot decimal separator on any machine. The
 * attributes gate the feature on a license, on presence capabilities and on the avatar feature
 * status.
 */
using System;
using System.ComponentModel;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.VCam
{
    [LicenseConstraint(LicenseGuid = "21c5c841-61b1-4449-b83b-c8bf13b90946", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.UserPresence | DeviceCapability.Presence)]
    [AvatarFeatureEnabledConstraint(AvatarFeatureStatus = AvatarFeatureStatus.Off, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    public class VCamCollaborationSettings : SettingsBase, IFeatureSettings
    {
        public VCamCollaborationSettings(SettingsRoot root) : base(root) { }
        public VCamCollaborationSettings() : base(null) { }

        [Setting("False")]
        public Boolean Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        [Setting("False")]
        public Boolean AttentionHighlightEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("AttentionHighlightEnabled")); }
            set { SetPropertyValue(value.ToString(), "AttentionHighlightEnabled"); }
        }

        /// <summary>
        /// Convert.ToInt32 without a culture argument parses in the current culture, and the setter
        /// formats in the current culture, so the two sides agree. A null stored value reads as 0.
        /// </summary>
        [Setting("750")]
        public Int32 ImageZoomTimeMs
        {
            get { return Convert.ToInt32(GetPropertyValue("ImageZoomTimeMs")); }
            set { SetPropertyValue(value.ToString(), "ImageZoomTimeMs"); }
        }

        [Setting("750")]
        public Int32 ImageIntensityChangeTimeMs
        {
            get { return Convert.ToInt32(GetPropertyValue("ImageIntensityChangeTimeMs")); }
            set { SetPropertyValue(value.ToString(), "ImageIntensityChangeTimeMs"); }
        }

        [Setting("1.3", Description = "With what factor to zoom in with.")]
        public double ZoomScale
        {
            // InvariantCulture is needed on both sides. Under a culture whose decimal separator is
            // a comma, parsing "1.3" with the current culture would not give 1.3, and writing 1.3
            // would produce "1,3".
            get { return Convert.ToDouble(GetPropertyValue("ZoomScale"), System.Globalization.CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "ZoomScale"); }
        }

        /// <summary>
        /// The code range-checks neither this value nor ZoomScale. Whatever double is set is stored
        /// as its invariant-culture text and read back the same way.
        /// </summary>
        [Setting("0.15", Description = "With what factor to lower intensity to.")]
        public double LowestIntensity
        {
            get { return Convert.ToDouble(GetPropertyValue("LowestIntensity"), System.Globalization.CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "LowestIntensity"); }
        }

        /// <summary>
        /// Bool text is culture-free ("True"/"False"), so no culture argument is needed on either
        /// side.
        /// </summary>
        [Setting("False")]
        public bool LoweringIntensityAlsoFadesTowardsBlack
        {
            get { return Convert.ToBoolean(GetPropertyValue("LoweringIntensityAlsoFadesTowardsBlack")); }
            set { SetPropertyValue(value.ToString(), "LoweringIntensityAlsoFadesTowardsBlack"); }
        }

    }
}
