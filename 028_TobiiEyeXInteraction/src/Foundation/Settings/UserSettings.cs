/*
 * Acts as the root settings object. The constructor builds each settings group, passing itself as
 * the root that group is built on. Besides the groups, it exposes a few top-level values that are
 * parsed from stored text on every read. It also forwards the IExtendedSettings emulation switch
 * to the base class.
 */
using Tobii.EyeX.Interaction.Foundation.Settings.Emulation;
using Tobii.EyeX.Interaction.Foundation.Settings.EventRecorder;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.AmbientLightLevelLogger;
using Tobii.EyeX.Interaction.Settings.Configuration.BatterySaver;
using Tobii.EyeX.Interaction.Settings.Configuration.KeyboardLight;
using Tobii.EyeX.Interaction.Settings.Configuration.Moonshot;
using Tobii.EyeX.Interaction.Settings.Configuration.NotificationArea;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.EyeX.Interaction.Settings.Configuration.Screentime;
using Tobii.EyeX.Interaction.Settings.Configuration.VCam;
using Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore;
using Tobii.EyeX.Interaction.Settings.Framework;
using System;
using Tobii.EyeX.Interaction.Settings.Configuration.Touchpad;
using Tobii.EyeX.Interaction.Settings.Configuration.PrecisionTouchpad;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Foundation.Settings
{
    public class UserSettings : SettingsRoot, IExtendedSettings
    {
        /// <summary>
        /// The factory goes to SettingsRoot first, and the groups are created only after the base
        /// constructor has run.
        /// </summary>
        public UserSettings(ISettingsProvidersFactory settingsProvidersFactory) : base(settingsProvidersFactory)
        {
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
            Security = new SecuritySettings(this);
            Statistics = new StatisticsSettings(this);
            Screentime = new ScreentimeSettings(this);
            GuestCalibrationLauncherSettings = new GuestCalibrationLauncherSettings(this);
            NotificationArea = new NotificationAreaSettings(this);
            JustType = new Tobii.EyeX.Interaction.Settings.Configuration.JustType.JustTypeSettings(this);
            VCam = new VCamSettings(this);
            BatterySaver = new BatterySaverSettings(this);
            BatterySaverNotification = new BatterySaverNotificationSettings(this);
            AmbientLightLevelLogger = new AmbientLightLevelLoggerSettings(this);
            Touchpad = new TouchpadSettings(this);
            PrecisionTouchpad = new PrecisionTouchpadSettings(this);
        }

        /// <summary>
        /// Groups with a private setter, and those with a getter only, are each assigned once in
        /// the constructor.
        /// </summary>
        public PointersSettings Pointers { get; private set; }

        public GazeSelectSettings GazeSelect { get; private set; }

        public PresenceSettings Presence { get; private set; }
        public virtual MoonshotSettings Moonshot { get; }

        public KeyboardLightEffectSettings KeyboardLightEffect { get; }
        
        public WindowsCoreSettings WindowsCore { get; private set; }

        public virtual PersistentSettings PersistentSettings { get; private set; }

        public LocalizationSettings Localization { get; }

        public EmulationSettings Emulation { get; }

        public EventRecorderSettings EventRecorder { get; }

        public SecuritySettings Security { get; private set; }

        /// <summary>
        /// Defaults to True. Convert.ToBoolean turns a null stored value into false and throws
        /// FormatException on text other than True or False in any letter case. The private setter
        /// writes the value back as True or False.
        /// </summary>
        [Setting("True", SecondaryKey= "_statistics_transmitusagedata")]
        public bool TransmitUsageData
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(TransmitUsageData))); } 
            private set { SetPropertyValue(value.ToString(), nameof(TransmitUsageData)); }
        }

        /// <summary>
        /// Free text with an empty default, returned without parsing.
        /// </summary>
        [Setting("")]
        public string StatisticsTestGroup
        {
            get { return GetPropertyValue(nameof(StatisticsTestGroup)); }
        }

        public StatisticsSettings Statistics { get; }

        public ScreentimeSettings Screentime { get; }

        public GuestCalibrationLauncherSettings GuestCalibrationLauncherSettings { get; }

        public NotificationAreaSettings NotificationArea {get; }

        public Tobii.EyeX.Interaction.Settings.Configuration.JustType.JustTypeSettings JustType { get; }

        public VCamSettings VCam { get; }

        public BatterySaverSettings BatterySaver {get; }

        public BatterySaverNotificationSettings BatterySaverNotification { get; }

        public AmbientLightLevelLoggerSettings AmbientLightLevelLogger { get; }

        public TouchpadSettings Touchpad { get; }

        public PrecisionTouchpadSettings PrecisionTouchpad { get; }

        /// <summary>
        /// Stored as the name of the maturity level; anything below Production turns on the beta
        /// features.
        /// </summary>
        [Setting("Production")]
        public ReleaseMaturity ReleaseMaturityLevel
        {
            // Enum.Parse matches member names case-sensitively and also accepts numeric strings. A
            // stored name that matches no member throws ArgumentException when the property is
            // read.
            get { return (ReleaseMaturity)Enum.Parse(typeof(ReleaseMaturity), GetPropertyValue(nameof(ReleaseMaturityLevel))); }
        }

        /// <summary>
        /// Explicit implementation, so the setter is reachable only through IExtendedSettings.
        /// Reads and writes go straight to the base class property.
        /// </summary>
        bool IExtendedSettings.EmulationEnabled
        {
            get { return base.EmulationEnabled; }
            set { base.EmulationEnabled = value; }
        }
    }
}
