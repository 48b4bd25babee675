/*
 * Groups the VCam module settings: an Enabled flag and three feature sections (Privacy,
 * Collaboration and Avatar) that share the SettingsRoot given to the module. The attributes gate
 * the module on a license, device tracking, display rotation, a tracked monitor, the
 * SecondaryCameraImage capability and battery saver being off. Only the root-taking constructor
 * builds the sections. The parameterless one leaves them null.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.VCam
{
    [LicenseConstraint(LicenseGuid = "b79ee1b3-2746-4d7b-aa8f-eaba67a85ac5", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
    [DisplayRotationConstraint(TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    [TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.SecondaryCameraImage)]
    [BatterySaverConstraint(BatterySaverStatus = BatterySaverStatus.Off, BatterySaverIgnore = BatterySaverIgnore.VCam, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    public class VCamSettings : SettingsBase, IModuleSettings
    {
        public VCamSettings(SettingsRoot settingsRoot) : base(settingsRoot) 
        {
            // Each section is built on the same root as the module, so all three read and write
            // through one SettingsRoot.
            Privacy = new VCamPrivacySettings(settingsRoot);
            Collaboration = new VCamCollaborationSettings(settingsRoot);
            Avatar = new VCamAvatarSettings(settingsRoot);
        }

        public VCamSettings() : base(null) { }

        /// <summary>
        /// Unlike the section properties, Enabled is not virtual, so a subclass cannot override it.
        /// </summary>
        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        public virtual VCamPrivacySettings Privacy
        {
            get;
            private set;
        }

        public virtual VCamCollaborationSettings Collaboration
        {
            get;
            private set;
        }

        public virtual VCamAvatarSettings Avatar
        {
            get;
            private set;
        }
    }
}
