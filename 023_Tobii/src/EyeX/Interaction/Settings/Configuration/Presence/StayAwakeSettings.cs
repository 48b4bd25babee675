/*
 * Feature settings for staying awake: an enabled flag and a statistics interval in minutes, both
 * stored as strings under their property names. The parameterless constructor passes null to
 * SettingsBase. Availability depends on presence capability, a display status of On and a license.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [TrackingDeviceCapabilityEnablabilityConstraint(
        DeviceCapability = DeviceCapability.UserPresence|DeviceCapability.Presence)]
    [DisplayStatusConstraint(DisplayStatus = DisplayStatus.On, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    [LicenseConstraint(
        LicenseGuid = "cd562bb6-3e2f-4c74-8c85-78a0983f829e",
        TrueValue = ConstraintLevel.Enabled,
	FalseValue = ConstraintLevel.NotAvailable)]
    public class StayAwakeSettings : SettingsBase, IFeatureSettings
    {
        public StayAwakeSettings(SettingsRoot root)
            : base(root)
        {
        }

        public StayAwakeSettings()
            : base(null)
        {
        }

        /// <summary>
        /// Besides its text, the attribute also names a SecondaryKey string for this setting.
        /// </summary>
        [Setting("True", SecondaryKey = "_presence_stayawake_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
            set { this.SetPropertyValue(value.ToString(), "Enabled"); }
        }

        /// <summary>
        /// An interval of 1440 minutes is 1440 / 60 = 24 hours. Declared virtual, so a subclass can
        /// override it.
        /// </summary>
        [Setting("1440")]
        public virtual int StayAwakeStatisticsRecordingIntervalMinutes
        {
            get { return Convert.ToInt32(this.GetPropertyValue("StayAwakeStatisticsRecordingIntervalMinutes")); }
            set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "StayAwakeStatisticsRecordingIntervalMinutes"); }
        }
    }
}
