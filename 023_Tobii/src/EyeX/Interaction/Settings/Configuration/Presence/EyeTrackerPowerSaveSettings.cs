/*
 * Holds one persisted on/off switch for eye tracker power saving. The value is stored as text
 * under the key "Enabled" and parsed back to a bool on each read. Its attributes make it available
 * only when the tracking device supports power save and is currently tracking. Display rotation
 * and tracked-monitor checks switch it between Enabled and Disabled rather than hiding it.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [TrackingDeviceOptionsConstraint(DeviceOptions = DeviceOptions.SupportsPowerSave)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
    [DisplayRotationConstraint(TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
                               FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked,
                              TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
                              FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    public class EyeTrackerPowerSaveSettings : SettingsBase, IModuleSettings
    {
        public EyeTrackerPowerSaveSettings(SettingsRoot root)
            : base(root)
        { }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            // bool.ToString gives "True" or "False" in every culture, which Convert.ToBoolean
            // parses back without regard to case, so a written value reads back unchanged.
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }
    }
}
