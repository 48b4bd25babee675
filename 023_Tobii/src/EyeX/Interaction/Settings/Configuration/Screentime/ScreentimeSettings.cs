/*
 * Groups the screen-time module's settings: an Enabled flag and three feature sections, all built
 * on the SettingsRoot that the module receives. The class attributes list the conditions that gate
 * the module: license, device tracking, display rotation, tracked monitor, display on and battery
 * saver off. All but the device-status condition give a level for both outcomes. Only the
 * root-taking constructor creates the sections. The parameterless one passes a null root and
 * leaves DistanceToScreen, ScreenBreaks and Movement null.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Screentime
{
    /// <summary>
    /// Only the license condition maps a failing check to NotAvailable. Every other condition here
    /// maps failure to Disabled.
    /// </summary>
    [LicenseConstraint(LicenseGuid = "c2248f4e-1337-4d8f-8eff-e2b785b59453", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [DisplayRotationConstraint(TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [DisplayStatusConstraint(DisplayStatus = DisplayStatus.On, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [BatterySaverConstraint(BatterySaverStatus = BatterySaverStatus.Off, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    public class ScreentimeSettings : SettingsBase, IModuleSettings
    {
        public ScreentimeSettings() : base(null) { }
        public ScreentimeSettings(SettingsRoot root) : base(root)
        {
            // Each section gets the same root as the module, so the module and its sections read
            // and write through one SettingsRoot.
            DistanceToScreen = new DistanceToScreenSettings(root);
            ScreenBreaks = new ScreenBreaksSettings(root);
            Movement = new MovementSettings(root);
        }

        /// <summary>
        /// Declared virtual, like the section properties, so a subclass can override it.
        /// </summary>
        [Setting("True")]
        public virtual bool Enabled { 
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        /// <summary>
        /// The private setter fixes each section at construction. Callers can change a section's
        /// values but cannot replace the section object.
        /// </summary>
        public virtual DistanceToScreenSettings DistanceToScreen { get; private set; }

        public virtual ScreenBreaksSettings ScreenBreaks { get; private set; }

        public virtual MovementSettings Movement { get; private set; }
    }
}
