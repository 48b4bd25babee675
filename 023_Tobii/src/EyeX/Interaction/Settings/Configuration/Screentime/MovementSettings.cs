/*
 * Bundles the tunable parameters for movement sampling: an on/off flag, timing and sample-count
 * integers, and several double factors and thresholds. Each property reads and writes text under
 * its own key through the base class. Doubles use the invariant culture on both read and write, so
 * text such as "0.025" always uses '.' as the decimal separator. Availability depends on a license
 * and on the device's low-frequency head position capability.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Screentime
{
    [LicenseConstraint(LicenseGuid = "f2faa999-e850-4786-9475-85647394fcf2",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.LowFrequencyHeadPosition)]
    public class MovementSettings : SettingsBase, IFeatureSettings
    {
        public MovementSettings(SettingsRoot root)
            : base(root)
        { }

        /// <summary>
        /// Passes a null root to the base class, so this instance has no settings root to read from
        /// or write to.
        /// </summary>
        public MovementSettings()
            : base(null)
        { }

        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }

        [Setting("1000")]
        public int ResamplingPeriodMilliseconds
        {
            // Integers are written and read in the current culture. Plain digit strings such as
            // "1000" parse the same way in any locale.
            get { return Convert.ToInt32(GetPropertyValue("ResamplingPeriodMilliseconds")); }
            set { SetPropertyValue(value.ToString(), "ResamplingPeriodMilliseconds"); }
        }

        /// <summary>
        /// The default 86400000 is below Int32.MaxValue (2147483647), so Convert.ToInt32 reads it
        /// without overflow. Stored text beyond that range would throw an OverflowException on
        /// read.
        /// </summary>
        [Setting("86400000")]
        public int AggregatedValuePeriod
        {
            get { return Convert.ToInt32(GetPropertyValue("AggregatedValuePeriod")); }
            set { SetPropertyValue(value.ToString(), "AggregatedValuePeriod"); }
        }

        [Setting("20")]
        public int MaximumNumberOfSamples
        {
            get { return Convert.ToInt32(GetPropertyValue("MaximumNumberOfSamples")); }
            set { SetPropertyValue(value.ToString(), "MaximumNumberOfSamples"); }
        }

        [Setting("0.025")]
        public double ScaleFactor
        {
            // The invariant culture keeps "0.025" from being misread in locales that use ',' as
            // the decimal mark. Reading with the current culture there would not give back 0.025.
            get { return Convert.ToDouble(GetPropertyValue("ScaleFactor"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ScaleFactor"); }
        }

        [Setting("0.2")]
        public double Weight
        {
            get { return Convert.ToDouble(GetPropertyValue("Weight"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Weight"); }
        }

        /// <summary>
        /// This threshold and MaxDeltaMovementThreshold are stored and set independently. Their
        /// defaults are 20.0 and 30.0.
        /// </summary>
        [Setting("20.0")]
        public double MinDeltaMovementThreshold
        {
            get { return Convert.ToDouble(GetPropertyValue("MinDeltaMovementThreshold"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MinDeltaMovementThreshold"); }
        }

        [Setting("30.0")]
        public double MaxDeltaMovementThreshold
        {
            get { return Convert.ToDouble(GetPropertyValue("MaxDeltaMovementThreshold"), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "MaxDeltaMovementThreshold"); }
        }

        [Setting("10")]
        public int MaxAge
        {
            get { return Convert.ToInt32(GetPropertyValue("MaxAge")); }
            set { SetPropertyValue(value.ToString(), "MaxAge"); }
        }
    }
}
