/*
 * Module-level settings that group the keyboard and logo feature objects with the module's own
 * values: light intensity, update frequencies, and the name, registry key and DLL file of an API.
 * The constructor that takes a SettingsRoot builds both children on the same root. The
 * parameterless constructor passes null and builds no children. Each value is kept as a string
 * under its property name and converted on access. The class attributes tie availability to
 * tracking status, keyboard light config, license, display rotation and tracked-monitor state.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Moonshot
{
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking, FalseValue = ConstraintLevel.Disabled)]
    [KeyboardLightConfigConstraint(KeyboardLightConfig =
        KeyboardLightConfig.Available, FalseValue = ConstraintLevel.NotAvailable)]
    [LicenseConstraint(
        LicenseGuid = "4cd54d03-57d6-468e-9cfb-3e45a894828d",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
	[DisplayRotationConstraint(TrueValue = ConstraintLevel.Enabled,FalseValue = ConstraintLevel.Disabled)]
    [TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked, TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.Disabled)]
    public class MoonshotSettings : SettingsBase, IModuleSettings
    {
        /// <summary>
        /// Keyboard and Logo stay null here, because get-only auto-properties can be assigned only
        /// in a constructor and this one does not assign them.
        /// </summary>
        public MoonshotSettings()
            : base(null)
        {
        }

        public MoonshotSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
            Keyboard = new KeyboardSettings(settingsRoot);
            Logo = new LogoSettings(settingsRoot);
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
            set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "Enabled"); }
        }

        public KeyboardSettings Keyboard { get; }
        public LogoSettings Logo { get; }

        /// <summary>
        /// Has no Setting attribute and no setter, unlike its neighbours, so it only reads what the
        /// store holds. Convert.ToInt32 throws FormatException on non-numeric text.
        /// </summary>
        public int LightIntensity
        {
            get { return Convert.ToInt32(this.GetPropertyValue("LightIntensity")); }
        }

        [Setting("7")]
        public int UpdateFrequency
        {
            get { return Convert.ToInt32(this.GetPropertyValue("UpdateFrequency")); }
            set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "UpdateFrequency"); }
        }

        /// <summary>
        /// These three string settings are returned exactly as stored, with no conversion.
        /// </summary>
        [Setting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Cyberel\\Command Center")]
        public string ApiRegistryKeyForPath => this.GetPropertyValue("ApiRegistryKeyForPath");

        [Setting("AFXBrightnessControlAPI10")]
        public string ApiName => this.GetPropertyValue("ApiName");


        [Setting("BrightnessAPI.dll")]
        public string ApiDllName => this.GetPropertyValue("ApiDllName");

        [Setting("50")]
        public int ApiUpdateFrequencyMs
        {
            get { return Convert.ToInt32(this.GetPropertyValue("ApiUpdateFrequencyMs")); }
            set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "ApiUpdateFrequencyMs"); }
        }

        /// <summary>
        /// Declared virtual, so a subclass can override how the count is read or written.
        /// </summary>
        [Setting("10")]
        public virtual int ApiClearCacheCount
        {
            get { return Convert.ToInt32(this.GetPropertyValue("ApiClearCacheCount")); }
            set { this.SetPropertyValue(value.ToString(System.Globalization.CultureInfo.InvariantCulture), "ApiClearCacheCount"); }
        }

    }
}
