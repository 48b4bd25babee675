using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration.AmbientLightLevelLogger;
using Tobii.EyeX.Interaction.Settings.Configuration.BatterySaver;
using Tobii.EyeX.Interaction.Settings.Configuration.KeyboardLight;
using Tobii.EyeX.Interaction.Settings.Configuration.Moonshot;
using Tobii.EyeX.Interaction.Settings.Configuration.NotificationArea;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.EyeX.Interaction.Settings.Configuration.Screentime;
using Tobii.EyeX.Interaction.Settings.Configuration.Touchpad;
using Tobii.EyeX.Interaction.Settings.Configuration.VCam;
using Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// The user settings tree the features read: one group per module, built on one SettingsRoot.
    /// The file providers list their keys from this interface ("GX." + property path).
    /// </summary>
    public interface IUserSettings : ISettingsRoot
    {
        PointersSettings Pointers { get; }
        GazeSelectSettings GazeSelect { get; }
        PresenceSettings Presence { get; }
        MoonshotSettings Moonshot { get; }
        KeyboardLightEffectSettings KeyboardLightEffect { get; }
        WindowsCoreSettings WindowsCore { get; }
        PersistentSettings PersistentSettings { get; }
        LocalizationSettings Localization { get; }
        SecuritySettings Security { get; }
        ScreentimeSettings Screentime { get; }
        GuestCalibrationLauncherSettings GuestCalibrationLauncherSettings { get; }
        VCamSettings VCam { get; }
        BatterySaverSettings BatterySaver { get; }
        BatterySaverNotificationSettings BatterySaverNotification { get; }
        AmbientLightLevelLoggerSettings AmbientLightLevelLogger { get; }
        TouchpadSettings Touchpad { get; }
        PrecisionTouchpadSettings PrecisionTouchpad { get; }
        NotificationAreaSettings NotificationArea { get; }
        JustType.JustTypeSettings JustType { get; }

        [Setting("True", SecondaryKey = "_statistics_transmitusagedata")]
        bool TransmitUsageData { get; }

        [Setting("")]
        string StatisticsTestGroup { get; }

        /// <summary>
        /// Anything below Production turns on the beta features (BetaModeSettings).
        /// </summary>
        [Setting("Production")]
        ReleaseMaturity ReleaseMaturityLevel { get; }
    }
}
