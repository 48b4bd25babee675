/*
 * Holds gaze-scroll tuning for the touchpad: an on/off flag with a secondary key, an integer
 * velocity multiplier, an inertia factor and a clutching threshold. Doubles are parsed with the
 * invariant culture. Availability is gated only by a license check that yields NotAvailable on
 * failure.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Touchpad
{
    [LicenseConstraint(LicenseGuid = "809c77fb-a30e-4e5c-b508-99e087b03b9c",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class TouchpadGazeScrollSettings : SettingsBase, IFeatureSettings
    {
        public TouchpadGazeScrollSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        { }
    
        [Setting("True", SecondaryKey = "_synatouchpad_touchpadgazescroll_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        /// <summary>
        /// Written with the invariant culture but read with Convert.ToInt32 in the current culture.
        /// For plain digits such as "7" both give the same number.
        /// </summary>
        [Setting("7")]
        public int VelocityMultiplier
        {
            get { return Convert.ToInt32(GetPropertyValue("VelocityMultiplier")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "VelocityMultiplier"); }
        }

        /// <summary>
        /// Parsed with the invariant culture, so the stored "0.61" reads as 0.61 whatever the
        /// system locale.
        /// </summary>
        [Setting("0.61")]
        public double Inertia
        {
            get { return Convert.ToDouble(GetPropertyValue("Inertia"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Inertia"); }
        }

        /// <summary>
        /// A double despite the whole-number default "250". Fractional values are stored and read
        /// back as written.
        /// </summary>
        [Setting("250")]
        public double ClutchingThresholdMs
        {
            get { return Convert.ToDouble(GetPropertyValue("ClutchingThresholdMs"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ClutchingThresholdMs"); }
        }
    }
}
