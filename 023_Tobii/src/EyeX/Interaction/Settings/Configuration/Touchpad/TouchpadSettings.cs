/*
 * Groups the touchpad module's settings. The constructor builds four feature settings objects and
 * exposes them as properties, all sharing the one settings root. Its own Enabled and
 * MultiFingerReportEnabled values are read-only here. Availability requires a minimum touchpad
 * driver version, the gaze capability, a tracking device status and a license. Display rotation
 * and tracked-monitor checks toggle it between Enabled and Disabled.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Touchpad
{
    [SynapticsTouchpadConstraint(MinimalDriverVersion = "19.0.12")]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
    [LicenseConstraint(LicenseGuid = "ad5f074e-8155-40e2-ab8c-16f89d0a2fd4",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [DisplayRotationConstraint(TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
                               FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked,
                              TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
                              FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    public class TouchpadSettings : SettingsBase, IModuleSettings
    {
        /// <summary>
        /// Hands the same settingsRoot to the base class and to every child, so the parent and all
        /// four features read and write through one root.
        /// </summary>
        public TouchpadSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        {
            TouchClick = new TouchClickSettings(settingsRoot);
            WarpInstantly = new TouchClickWarpInstantlySettings(settingsRoot);
            GazeScroll = new TouchpadGazeScrollSettings(settingsRoot);
            TouchpadPinch = new TouchpadPinchSettings(settingsRoot);
        }

        /// <summary>
        /// The private setter means these children are fixed once the constructor assigns them;
        /// outside code cannot swap them.
        /// </summary>
        public TouchClickSettings TouchClick { get; private set; }

        public TouchClickWarpInstantlySettings WarpInstantly { get; private set; }

        public TouchpadGazeScrollSettings GazeScroll { get; private set; }

        public TouchpadPinchSettings TouchpadPinch { get; private set; }

        /// <summary>
        /// Both this flag and Enabled below have no setter, so they can only be read through this
        /// class.
        /// </summary>
        [Setting("True")]
        public bool MultiFingerReportEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("MultiFingerReportEnabled")); }
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
        }
    }
}
