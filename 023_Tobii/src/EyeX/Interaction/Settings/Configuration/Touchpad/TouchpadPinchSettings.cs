/*
 * Persists the touchpad pinch switch and its threshold, each as text under its own key.
 * Availability depends only on a license check that maps failure to NotAvailable.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Touchpad
{
    [LicenseConstraint(LicenseGuid = "d0f5de40-6d38-4f45-931a-eb84e5d1917f",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class TouchpadPinchSettings : SettingsBase, IFeatureSettings
    {
        public TouchpadPinchSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        { }
    
        [Setting("True", SecondaryKey = "_synatouchpad_touchpadgazepinch_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        /// <summary>
        /// Kept as a whole-number percentage, so the default "20" reads as 20, not 0.20. Fractional
        /// text would fail Convert.ToInt32.
        /// </summary>
        [Setting("20")]
        public int PinchFactorThresholdPercent
        {
            get { return Convert.ToInt32(GetPropertyValue("PinchFactorThresholdPercent")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "PinchFactorThresholdPercent"); }
        }
    }
}
