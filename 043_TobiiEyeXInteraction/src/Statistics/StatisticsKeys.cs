/*
 * Holds the key strings under which statistics values are recorded. Dot-separated prefixes group
 * them into screen settings, tracker, bundle, security, driver and application keys.
 */
namespace Tobii.EyeX.Interaction.Statistics
{
    public static class StatisticsKeys
    {
        /// <summary>
        /// These are const fields, so their values are compiled into every assembly that uses them.
        /// Changing a key here requires rebuilding each referencing assembly.
        /// </summary>
        public const string SettingsSystemScreenInfo = "settings.system.screen.info";
        public const string SettingsSystemTrackedScreenInfo = "settings.system.trackedscreen.info";
        public const string SettingsSystemDisplayInfo = "settings.system.display.info";
        public const string TrackerPlatformType = "tracker.platformtype";
        public const string TrackerSubPlatformType = "tracker.subplatformtype";
        public const string BundleVersion = "bundle.version";
        public const string WindowsHelloStatus = "security.windowshello.status";
        public const string GenericDriverInstallDate = "drivers.generic.installdate";
        public const string IsxExtensionDriverInstallDate = "drivers.isxextension.installdate";
        public const string BaseDriverInstallDate = "drivers.base.installdate";

        public const string DriverVersion = "driver.version";
        public const string ExperienceAppInstallDate = "app.experience.installdate";
        public const string DeviceType = "driver.devicetype";
    }

}
