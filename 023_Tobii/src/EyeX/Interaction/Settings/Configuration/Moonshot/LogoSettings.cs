/*
 * Holds one on/off setting for a feature, read from and written to the shared settings store as
 * the text "True" or "False". Its attributes make it Disabled without user-presence capability or
 * when the display config flags are not met, and NotAvailable without its license.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Moonshot
{
    [TrackingDeviceCapabilityEnablabilityConstraint(
        DeviceCapability = DeviceCapability.UserPresence,
        FalseValue = ConstraintLevel.Disabled)]
    [DisplayConfigConstraint(
        DisplayConfig = DisplayConfig.OneDisplay | DisplayConfig.NoScreenDuplicating,
        FalseValue = ConstraintLevel.Disabled)]
    [LicenseConstraint(
        LicenseGuid = "cb635e9a-fc79-412d-9681-2146870756b3",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class LogoSettings : SettingsBase, IFeatureSettings
    {
        public LogoSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        {
        }

        /// <summary>
        /// A bool formatted with the invariant culture gives "True" or "False", the same spelling
        /// as the attribute's text.
        /// </summary>
        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
            set { this.SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }
    }
}
