/*
 * Groups the precision touchpad module's settings: its own enable and visualization values, plus
 * four feature settings objects built in the constructor on the same SettingsRoot. Seven class
 * attributes declare availability constraints on license, Windows version, tracking capability,
 * display rotation, device status, touchpad and tracked monitor. Values are stored as text through
 * SettingsBase and converted on each read.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad
{
    [LicenseConstraint(LicenseGuid = "b5eec096-0bb6-4213-b9fe-ec22010f6277", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [WindowsVersionConstraint(WindowsMinVersion = WindowsVersionEnum.Windows10)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze | DeviceCapability.LowFrequencyHeadRotation | DeviceCapability.HeadPosition)]
    [DisplayRotationConstraint(TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
    [PrecisionTouchpadConstraint]
    [TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    public class PrecisionTouchpadSettings : SettingsBase, IModuleSettings
    {
        public PrecisionTouchpadSettings(SettingsRoot userSettings)
            : base(userSettings)
        {
            // All four children receive the same root that is passed to the base constructor, so
            // module and feature values are held by one SettingsRoot. The get-only properties
            // below cannot change after this.
            Scroll = new PrecisionTouchpadScrollSettings(userSettings);
            Warp = new PrecisionTouchpadWarpSettings(userSettings);
            TaskSwitching = new PrecisionTouchpadTaskSwitchingSettings(userSettings);
            EyeTouchWarp = new PtpEyeTouchWarpSettings(userSettings);
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        public PrecisionTouchpadScrollSettings Scroll { get; }

        public PrecisionTouchpadWarpSettings Warp { get; }

        public PrecisionTouchpadTaskSwitchingSettings TaskSwitching { get; }

        public PtpEyeTouchWarpSettings EyeTouchWarp { get; }

        [Setting("True")]
        public bool VisualizationEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("VisualizationEnabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "VisualizationEnabled"); }
        }

        /// <summary>
        /// Read with Convert.ToInt32 and written with InvariantCulture; the Setting string "23"
        /// uses the same plain integer form.
        /// </summary>
        [Setting("23")]
        public int VisualizationDiameterMm
        {
            get { return Convert.ToInt32(GetPropertyValue("VisualizationDiameterMm")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "VisualizationDiameterMm"); }
        }
    }
}
