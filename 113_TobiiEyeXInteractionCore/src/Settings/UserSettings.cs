using System;
using Tobii.EyeX.Interaction.Core.Settings.Emulation;
using Tobii.EyeX.Interaction.Core.Settings.EventRecorder;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Configuration.KeyboardLight;
using Tobii.EyeX.Interaction.Settings.Configuration.Moonshot;
using Tobii.EyeX.Interaction.Settings.Configuration.NotificationArea;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad;
using Tobii.EyeX.Interaction.Settings.Configuration.Screentime;
using Tobii.EyeX.Interaction.Settings.Configuration.Touchpad;
using Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Settings
{
    /// <summary>
    /// Includes the user settings.
    /// </summary>
    public class UserSettings : SettingsRoot, IUserSettings, IExtendedSettings
    {
        /// <summary>
        /// Child settings objects are built in the constructor, so the whole tree exists before the
        /// object is used.
        /// </summary>
        public UserSettings(
            ISettingsProvidersFactory settingsProvidersFactory,
            IAvailabilityControllerExtensionsWrapper availabilityController)
            : base(settingsProvidersFactory)
        {
            Touchpad = new TouchpadSettings(this);
            PrecisionTouchpad = new PrecisionTouchpadSettings(this);
            Pointers = new PointersSettings(this);
            GazeSelect = new GazeSelectSettings(this);
            Presence = new PresenceSettings(this);
            WindowsCore = new WindowsCoreSettings(this);
            PersistentSettings = new PersistentSettings(this);
            Localization = new LocalizationSettings(this);
            Moonshot = new MoonshotSettings(this);
            KeyboardLightEffect = new KeyboardLightEffectSettings(this);
            Emulation = new EmulationSettings(this);
            EventRecorder = new EventRecorderSettings(this);
            EyeTrackerPowerSave = new EyeTrackerPowerSaveSettings(this);
            // Security is the only child that also needs the availability controller.
            Security = new SecuritySettings(this, availabilityController);
            Statistics = new StatisticsSettings(this);
            Screentime = new ScreentimeSettings(this);
            GuestCalibrationLauncherSettings = new GuestCalibrationLauncherSettings(this);
            NotificationArea = new NotificationAreaSettings(this);
        }

        /// <summary>
        /// Should the system send usage data to Tobii? Can also be called privacy or usage statistics setting.
        /// </summary>
        [Setting("True", SecondaryKey = /*_AREA_*/ "_statistics" + /*_KEY_*/ "_transmitusagedata")]
        public bool TransmitUsageData
        {
            // Convert.ToBoolean throws on any text other than True or False, so a wrong registry
            // value makes reading this property throw.
            get { return Convert.ToBoolean(GetPropertyValue()); }
            // The private setter stores the value with bool.ToString, which gives True or False
            // and keeps it readable by the getter.
            private set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// An empty default means Upgrade writes an empty string for this key.
        /// </summary>
        [Setting("")]
        public string StatisticsTestGroup
        {
            // There is no setter, so this value is changed only through the provider.
            get { return GetPropertyValue(); }
        }

        /// <summary>
        /// Settings related to the touchpad.
        /// </summary>
        public TouchpadSettings Touchpad { get; private set; }

        public PrecisionTouchpadSettings PrecisionTouchpad { get; }

        public PointersSettings Pointers { get; private set; }

        /// <summary>
        /// Settings related to Gaze Selection.
        /// </summary>
        public GazeSelectSettings GazeSelect { get; private set; }

        /// <summary>
        /// Settings related to Presence.
        /// </summary>
        public PresenceSettings Presence { get; private set; }

        /// <summary>
        /// Settings related to Moonshot.
        /// </summary>
        public virtual MoonshotSettings Moonshot { get; }

        /// <summary>
        /// Settings related to keyboard light effect.
        /// </summary>
        public KeyboardLightEffectSettings KeyboardLightEffect { get; }

        /// <summary>
        /// Settings related to Windows Core.
        /// </summary>
        public WindowsCoreSettings WindowsCore { get; private set; }

        /// <summary>
        /// Settings that need to survive reinstall
        /// </summary>
        public virtual PersistentSettings PersistentSettings { get; private set; }

        /// <summary>
        /// Settings related to localization.
        /// </summary>
        public LocalizationSettings Localization { get; }

        /// <summary>
        /// Settings related to Emulation of hardware.
        /// </summary>
        public EmulationSettings Emulation { get; }

        /// <summary>
        /// Settings related to Event Recorder.
        /// </summary>
        public EventRecorderSettings EventRecorder { get; }

        /// <summary>
        /// Settings related to eye tracker's power save.
        /// </summary>
        public EyeTrackerPowerSaveSettings EyeTrackerPowerSave { get; private set; }

        /// <summary>
        /// Settings related to security.
        /// </summary>
        public SecuritySettings Security { get; private set; }

        /// <summary>
        /// Settings related to statistics.
        /// </summary>
        public StatisticsSettings Statistics { get; }

        /// <summary>
        /// Settings related to screentime.
        /// </summary>
        public ScreentimeSettings Screentime { get; }

        /// <summary>
        /// Settings related to the guest calibration launcher
        /// </summary>
        public GuestCalibrationLauncherSettings GuestCalibrationLauncherSettings { get; }

        /// <summary>
        /// Settings for the notification area.
        /// </summary>
        public NotificationAreaSettings NotificationArea { get; }

        /// <summary>
        /// This explicit implementation exposes the base EmulationEnabled only through
        /// IExtendedSettings.
        /// </summary>
        bool IExtendedSettings.EmulationEnabled { get => base.EmulationEnabled; set => base.EmulationEnabled = value; }
    }
}
