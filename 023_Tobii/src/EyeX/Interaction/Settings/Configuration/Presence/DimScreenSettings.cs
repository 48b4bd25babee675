/*
 * Holds the dim-screen configuration as string-backed typed properties on SettingsBase. It adds a
 * brightness-change display constraint to the rotation, status, license and presence constraints
 * used by the blur-screen settings. Some getters normalise what they read: the simulated dimming
 * opacity is clamped to 0..1, and the fade durations are converted from whole milliseconds to
 * TimeSpan, with negatives raised to zero. BrightnessRestorePoints is a raw string that is passed
 * through without parsing.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [DisplayRotationConstraint(TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    [DisplayStatusConstraint(DisplayStatus = DisplayStatus.On, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    [LicenseConstraint(LicenseGuid = "71203ec8-2b3b-4ce1-88ee-bf93244b5ebc", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [MultiMonitorPresenceOrSingleMonitorUserPresenceConstraint]
    [DisplayConfigConstraint(DisplayConfig = DisplayConfig.BrightnessChangeSupported)]
    public class DimScreenSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// Builds the object with a null root. Unlike BlurScreenSettings, this class has no child
        /// settings to create.
        /// </summary>
        public DimScreenSettings() : base(null)
        {
        }

        public DimScreenSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        /// <summary>
        /// Besides its value, the attribute carries a SecondaryKey for the settings framework. The
        /// accessors themselves use only GetPropertyValue and SetPropertyValue.
        /// </summary>
        [Setting("True", SecondaryKey= "_presence_dimscreen_enabled")]
        public virtual bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        [Setting("False")]
        public virtual bool AllowSimulatedScreenpadDimming
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        [Setting("0.8")]
        public virtual float SimulatedScreenpadDimmingMaximumOpacity
        {
            get
            {
                // The stored value is clamped on read, so "1.3" returns 1.0 and "-0.2" returns
                // 0.0. The setter stores whatever it is given, so the raw value can be out of
                // range even though a read never is.
                var result = Convert.ToSingle(GetPropertyValue(), CultureInfo.InvariantCulture);
                return result > 1.0f ? 1.0f : (result < 0.0f ? 0.0f : result); // Hard cap on upper bound.
            }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("15")]
        public virtual int DimScreenTimeoutS
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("5")]
        public virtual int DimScreenPrivacyModeTimeoutS
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("5")]
        public virtual int DimScreenPresenceTimeoutS
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("200")]
        public virtual TimeSpan UniformDimDurationFadeIn
        {
            // The value is stored as whole milliseconds: "200" reads as 0.2 seconds, and a
            // negative stored value such as "-50" reads as TimeSpan.Zero.
            get { return TimeSpan.FromMilliseconds(Math.Max(0, Convert.ToInt32(GetPropertyValue()))); }
            // The int cast drops fractions, so 250.7 ms is stored as "250", and Math.Max stores
            // any negative span as "0".
            set => SetPropertyValue(Math.Max(0, (int)value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture));
        }

        [Setting("600")]
        public virtual TimeSpan UniformDimDurationFadeOut
        {
            get { return TimeSpan.FromMilliseconds(Math.Max(0, Convert.ToInt32(GetPropertyValue()))); }
            set => SetPropertyValue(Math.Max(0, (int)value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture));
        }

        [Setting("False")]
        public virtual bool IgnoreDisplayRequiredFlag
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// Read and written as raw text with no conversion, and the attribute gives it an empty
        /// string.
        /// </summary>
        [Setting("", Description = "Serialized data with restore points for screens dimmed.")]
        public virtual string BrightnessRestorePoints
        {
            get => GetPropertyValue();
            set => SetPropertyValue(value);
        }
    }
}
