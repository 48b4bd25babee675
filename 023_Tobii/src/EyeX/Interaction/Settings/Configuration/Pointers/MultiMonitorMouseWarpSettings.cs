/*
 * Holds an Enabled flag, a shortcut string and two enum choices, Trigger and Target, for a
 * feature. The attributes restrict the feature to a license, more than one display with no screen
 * duplication, a device that is tracking, and head rotation and position capability. Every value
 * is stored as text through SettingsBase, and enums are stored as their integer values.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Pointers
{
    [LicenseConstraint(LicenseGuid = "f13b2c4d-17d0-48df-ada7-ef516b0edb24", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [DisplayConfigConstraint(DisplayConfig = DisplayConfig.MoreThanOneDisplay | DisplayConfig.NoScreenDuplicating)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.LowFrequencyHeadRotation | DeviceCapability.HeadPosition)]
    public class MultiMonitorMouseWarpSettings : SettingsBase, IFeatureSettings
    {

        public MultiMonitorMouseWarpSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {

        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        [Setting("")]
        public String Shortcut
        {
            get { return GetPropertyValue("Shortcut"); }
            set { SetPropertyValue(value, "Shortcut"); }
        }

        [Setting("0")]
        public InputTrigger Trigger
        {
            // The setter writes the enum as its int, and the getter casts the parsed int back. A
            // stored number with no named InputTrigger member still comes back as that number,
            // typed as the enum.
            get { return (InputTrigger)Convert.ToInt32(GetPropertyValue("Trigger")); }
            set { SetPropertyValue(((int)value).ToString(), "Trigger"); }
        }

        [Setting("1")]
        public MonitorWarpTarget Target
        {
            get { return (MonitorWarpTarget)Convert.ToInt32(GetPropertyValue("Target")); }
            set { SetPropertyValue(((int)value).ToString(), "Target"); }
        }

    }
}
