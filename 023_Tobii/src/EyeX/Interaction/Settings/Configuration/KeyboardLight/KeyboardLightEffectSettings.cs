/*
 * Groups the keyboard-light effect switch with a nested ConceptSettings instance that carries the
 * detailed keyboard-light choices. The class attributes declare license, tracking-status,
 * effect-configuration, display-rotation and tracked-monitor conditions, while the nested class
 * declares its own.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;


namespace Tobii.EyeX.Interaction.Settings.Configuration.KeyboardLight
{
    [LicenseConstraint(LicenseGuid = "fa631ef8-2fff-44a8-ba14-e42666be8d15", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [TrackingDeviceStatusConstraint(RequiredDeviceStatus = DeviceStatus.Tracking, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [KeyboardLightEffectConfigConstraint(KeyboardLightConfig = KeyboardLightEffectConfig.Available, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [DisplayRotationConstraint(TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    [TrackedMonitorConstraint(TrackedMonitorStatus = TrackedMonitorStatus.Tracked, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    public class KeyboardLightEffectSettings : SettingsBase, IModuleSettings
    {
        /// <summary>
        /// With this constructor the base gets a null root and Keyboard is never assigned, so
        /// Keyboard stays null.
        /// </summary>
        public KeyboardLightEffectSettings()
            : base(null)
        {
        }

        public KeyboardLightEffectSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        {
            // The nested settings share this object's root. Keyboard is get-only, so a constructor
            // is the only place it can be set.
            Keyboard = new ConceptSettings(settingsRoot);
        }

        [Setting("True")]
        public bool Enabled
        {

            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        public ConceptSettings Keyboard { get; }
    }
}
