/*
 * Persists two bool values for instant warping during touch-click, both defaulting to "True".
 * Availability rests only on a license check that maps failure to NotAvailable.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Touchpad
{
    [LicenseConstraint(LicenseGuid = "8474b484-6680-41ac-a2f4-9f8b8b69f671",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class TouchClickWarpInstantlySettings : SettingsBase, IFeatureSettings
    {
        public TouchClickWarpInstantlySettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        { }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        /// <summary>
        /// Stored under its own key "Value", separate from Enabled, so the two flags can differ.
        /// </summary>
        [Setting("True")]
        public bool Value
        {
            get { return Convert.ToBoolean(GetPropertyValue("Value")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Value"); }
        }
    }
}
