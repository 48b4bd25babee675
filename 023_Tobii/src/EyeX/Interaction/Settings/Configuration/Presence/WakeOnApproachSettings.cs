/*
 * Feature settings for waking on approach: an enabled flag and a statistics interval in minutes,
 * both stored as strings under their property names. Unlike StayAwakeSettings, only a license
 * gates it.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [LicenseConstraint(
        LicenseGuid = "14b5086a-4288-40b5-a72a-c947ba958362",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class WakeOnApproachSettings : SettingsBase, IFeatureSettings
    {
        public WakeOnApproachSettings(SettingsRoot root) : base(root)
        {
        }

        public WakeOnApproachSettings()
            : base(null)
        {
        }

        [Setting("True", SecondaryKey = "_presence_wakeapproach_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
            set { this.SetPropertyValue(value.ToString(), "Enabled"); }
        }

        /// <summary>
        /// As with stay-awake, a 1440-minute interval is 24 hours. This property is also virtual.
        /// </summary>
        [Setting("1440")]
        public virtual int WakeOnApproachStatisticsRecordingIntervalMinutes
        {
            get { return Convert.ToInt32(this.GetPropertyValue("WakeOnApproachStatisticsRecordingIntervalMinutes")); }
            set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "WakeOnApproachStatisticsRecordingIntervalMinutes"); }
        }
    }
}
