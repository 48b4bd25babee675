namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    using System;
    using System.Globalization;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore.ActionCenter;
    using Tobii.EyeX.Interaction.Settings.Framework;

    /// <summary>
    /// Configuration settings for the WindowsCore module.
    /// </summary>
    [WindowsVersionConstraint(WindowsMinVersion = WindowsVersionEnum.Win8_1)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    [TrackingDeviceCapabilityAvailabilityConstraint(DeviceCapability = DeviceCapability.Gaze,
        FalseValue = ConstraintLevel.NotAvailable)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking)]
    [LicenseConstraint(LicenseGuid = "7d56142d-d284-47b2-8d15-bd908f19400a",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    [DisplayRotationConstraint(
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.Disabled)]
    [TrackedMonitorConstraint(
        TrackedMonitorStatus = TrackedMonitorStatus.Tracked,
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.Disabled)]
    [BatterySaverConstraint(
        BatterySaverStatus = BatterySaverStatus.Off,
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.Disabled)]
    public class WindowsCoreSettings : SettingsBase, IModuleSettings
    {
        /// <summary>
        /// Every child shares this root, so enabling or disabling here does not copy values into
        /// the children.
        /// </summary>
        public WindowsCoreSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
            ActionCenter = new ActionCenterSettings(settingsRoot);
            SnapAssist = new SnapAssistSettings(settingsRoot);
            Taskbar = new TaskbarSettings(settingsRoot);
            DesktopSettings = new DesktopSettings(settingsRoot);
            // Even when WindowsCore is available, AppSwitcher applies its own Windows 8.1-only
            // constraint.
            AppSwitcher = new AppSwitcherSettings(settingsRoot);
            TitleBar = new TitleBarSettings(settingsRoot);
            SystemTrayUtils = new SystemTrayUtilsSettings(settingsRoot);
        }

        /// <summary>
        /// Configuration settings for the taskbar sub-feature.
        /// </summary>
        public TaskbarSettings Taskbar { get; private set; }

        /// <summary>
        /// Configuration settings for the Desktop sub-feature.
        /// </summary>
        public DesktopSettings DesktopSettings { get; private set; }

        /// <summary>
        /// Configuration settings for Action Center sub-feature.
        /// </summary>
        public ActionCenterSettings ActionCenter { get; private set; }

        /// <summary>
        /// Configuration settings for SnapAssist sub-feature.
        /// </summary>
        public SnapAssistSettings SnapAssist { get; private set; }

        /// <summary>
        /// Configuration settings for AppSwitcher sub-feature.
        /// </summary>
        public AppSwitcherSettings AppSwitcher { get; private set; }

        /// <summary>
        /// Configuration settings for TitleBar sub-feature.
        /// </summary>
        public TitleBarSettings TitleBar { get; private set; }

        /// <summary>
        /// Configuration settings for SystemTray sub-feature.
        /// </summary>
        public SystemTrayUtilsSettings SystemTrayUtils { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the WindowsCore module is running.
        /// </summary>
        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), nameof(Enabled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the WindowsCore module is marking menus.
        /// </summary>
        [Setting("False")]
        public bool MenusEnabled
        {
            // Off by default, so menus are not marked until the setting is changed.
            get { return Convert.ToBoolean(GetPropertyValue(nameof(MenusEnabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), nameof(MenusEnabled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the experimental highlights are activated.
        /// </summary>
        [Setting("True")]
        public bool HighlightsEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(HighlightsEnabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), nameof(HighlightsEnabled));
            }
        }
    }
}
