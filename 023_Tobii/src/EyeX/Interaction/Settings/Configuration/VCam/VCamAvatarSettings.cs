/*
 * Stores three settings for a VCam avatar feature as strings under fixed keys in SettingsBase: an
 * on/off flag, an attention-highlight flag and an avatar URL. Its attributes gate it on a license
 * and on the FacialLandmarks device capability, and both map failure to NotAvailable.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.VCam
{
    [LicenseConstraint(LicenseGuid = "4f98c6b6-1dce-4ea9-b04e-96229f7c1ce9", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityAvailabilityConstraint(DeviceCapability = DeviceCapability.FacialLandmarks, FalseValue = ConstraintLevel.NotAvailable)]
    public class VCamAvatarSettings : SettingsBase, IFeatureSettings
    {
        public VCamAvatarSettings(SettingsRoot root) : base(root) {}
        public VCamAvatarSettings() : base(null) {}

        [Setting("False")]
        public Boolean Enabled { 
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); } 
        }

        /// <summary>
        /// Defaults to "True", while Enabled defaults to "False". The two are stored independently.
        /// </summary>
        [Setting("True")]
        public Boolean DisableAttentionHighlight {
            get { return Convert.ToBoolean(GetPropertyValue("DisableAttentionHighlight")); }
            set { SetPropertyValue(value.ToString(), "DisableAttentionHighlight"); }
        }

        /// <summary>
        /// Passed through as a raw string with no parsing. The default is the empty string, and
        /// this class does no conversion or validation of the text.
        /// </summary>
        [Setting("")]
        public String AvatarUrl
        {
            get { return GetPropertyValue("AvatarUrl"); }
            set { SetPropertyValue(value, "AvatarUrl"); }
        }
    }
}
