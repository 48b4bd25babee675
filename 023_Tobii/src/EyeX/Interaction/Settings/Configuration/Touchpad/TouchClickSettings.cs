/*
 * Holds the parameters for touch-click: on/off switches, radii and timings as doubles, a
 * sensitivity factor, and a read-only delay. Each value is text under its own key, parsed on every
 * read. Doubles go through the invariant culture both ways. Availability needs the device's gaze
 * capability and a license whose failure makes the feature NotAvailable.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Touchpad
{
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    [LicenseConstraint(LicenseGuid = "d7d656f5-923a-4b8f-9128-c39e2539ec2c",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class TouchClickSettings : SettingsBase, IFeatureSettings
    {
        public TouchClickSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        { }

        [Setting("True", SecondaryKey = "_synatouchpad_touchclick_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            // bool.ToString with a format provider still gives "True" or "False", so the culture
            // argument does not change the stored text.
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }
    
        [Setting("True")]
        public bool ConcealMouse
        {
            get { return Convert.ToBoolean(GetPropertyValue("ConcealMouse")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ConcealMouse"); }
        }

        /// <summary>
        /// Integer-looking defaults such as "20" parse as the double 20.0.
        /// </summary>
        [Setting("20")]
        public double AnalogAdjustRadiusInMm
        {
            get { return Convert.ToDouble(GetPropertyValue("AnalogAdjustRadiusInMm"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "AnalogAdjustRadiusInMm"); }
        }

        /// <summary>
        /// Kept as a double although its default "200" has no fraction; the key keeps the
        /// property's spelling.
        /// </summary>
        [Setting("200")]
        public double DelayAcivationTime
        {
            get { return Convert.ToDouble(GetPropertyValue("DelayAcivationTime"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "DelayAcivationTime"); }
        }

        [Setting("60")]
        public double DeadzoneRadiusInMm
        {
            get { return Convert.ToDouble(GetPropertyValue("DeadzoneRadiusInMm"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "DeadzoneRadiusInMm"); }
        }
    
        /// <summary>
        /// Defaults to 15, below DeadzoneRadiusInMm's default of 60. Nothing here ties the two
        /// values together.
        /// </summary>
        [Setting("15")]
        public double InnerDeadzoneClampRadius
        {
            get { return Convert.ToDouble(GetPropertyValue("InnerDeadzoneClampRadius"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "InnerDeadzoneClampRadius"); }
        }

        [Setting("0.25")]
        public double Sensitivity
        {
            get { return Convert.ToDouble(GetPropertyValue("Sensitivity"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Sensitivity"); }
        }

        /// <summary>
        /// Has no setter, so code using this class can only read it. Convert.ToInt32 parses the
        /// stored "200" as 200.
        /// </summary>
        [Setting("200")]
        public int MouseUpDelay
        {
            get { return Convert.ToInt32(GetPropertyValue("MouseUpDelay")); }
        }
    }
}
