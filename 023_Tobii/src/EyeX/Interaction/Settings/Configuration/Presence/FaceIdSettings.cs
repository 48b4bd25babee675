/*
 * Describes face-recognition settings. Its attributes make availability and enablement depend on
 * the tracking device's FaceId capability and on a license. Enabled and the timeout go through the
 * string store in SettingsBase. The toast flag is kept only in this object.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [TrackingDeviceCapabilityAvailabilityConstraint(DeviceCapability = DeviceCapability.FaceId, FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.FaceId)]
    [LicenseConstraint(LicenseGuid = "c3a7f9c2-a155-42a9-b975-de1ecfabc3b3", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    public class FaceIdSettings : SettingsBase, IFeatureSettings
    {
        public FaceIdSettings() : base(null)
        {
        }

        /// <summary>
        /// BlurScreenSettings uses this constructor to put its FaceId child on the same root.
        /// </summary>
        public FaceIdSettings(SettingsRoot root) : base(root)
        {
        }

        [Setting("False")]
        public virtual bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        [Setting("500")]
        public virtual int FaceUnrecognitionChangedTimeoutMs
        {
            // Convert.ToInt32 throws a FormatException if the stored text is not a whole number.
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// A plain auto-property that is not routed through GetPropertyValue or SetPropertyValue,
        /// so it starts false and is not kept with the other settings.
        /// </summary>
        public bool EnrollmentNeededToastShown { get; set; }
    }
}
