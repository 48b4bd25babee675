/*
 * Stores a VCam privacy feature's settings as strings under fixed keys in SettingsBase: an on/off
 * flag, a background image file path and a fade time in milliseconds. The attributes gate it on a
 * license, mapping failure to NotAvailable, and on the UserPresence and Presence capabilities
 * combined with a bitwise OR.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.VCam
{
    [LicenseConstraint(LicenseGuid = "912d6f36-e16a-4c76-9c58-5b3be5658476", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.UserPresence | DeviceCapability.Presence)]
    public class VCamPrivacySettings : SettingsBase, IFeatureSettings
    {
        public VCamPrivacySettings(SettingsRoot root) : base(root) { }
        public VCamPrivacySettings() : base(null) { }

        [Setting("False")]
        public Boolean Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        /// <summary>
        /// Stored and returned as raw text with no conversion. The default is the empty string, and
        /// this class does not check that the path names an existing file.
        /// </summary>
        [Setting("")]
        public String BackgroundImageFile
        {
            get { return GetPropertyValue("BackgroundImageFile"); }
            set { SetPropertyValue(value, "BackgroundImageFile"); }
        }

        /// <summary>
        /// Parsed with Convert.ToInt32, so a null stored value reads as 0, while non-numeric text
        /// throws.
        /// </summary>
        [Setting("500")]
        public Int32 BackgroundImageFadeTimeMs
        {
            get { return Convert.ToInt32(GetPropertyValue("BackgroundImageFadeTimeMs")); }
            set { SetPropertyValue(value.ToString(), "BackgroundImageFadeTimeMs"); }
        }
    }
}
