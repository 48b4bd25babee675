/*
 * Exposes the blur-screen configuration as typed properties whose values are held as strings by
 * SettingsBase. Each getter converts the result of GetPropertyValue(), and each setter formats its
 * value and passes it to SetPropertyValue(). The class attributes attach rotation, display-status,
 * license and presence constraints for the settings framework to evaluate. When the class is built
 * with a SettingsRoot, it also creates the FaceId and HighPrivacyMode child settings on that same
 * root.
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
    [LicenseConstraint(LicenseGuid = "56557d1c-a99c-4046-9e36-70018ea36fdd", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [MultiMonitorPresenceOrSingleMonitorUserPresenceConstraint]
    public class BlurScreenSettings : SettingsBase, IModuleSettings
    {
        /// <summary>
        /// Passes a null root and never assigns FaceId or HighPrivacyMode, so both read as null on
        /// an instance built this way.
        /// </summary>
        public BlurScreenSettings() : base(null)
        {
        }

        public BlurScreenSettings(SettingsRoot root)
            : base(root)
        {
            // The children get the same root as the base, and their private setters mean only this
            // constructor assigns them.
            FaceId = new FaceIdSettings(root);
            HighPrivacyMode = new HighPrivacyModeSettings(root);
        }

        [Setting("False")]
        public virtual bool Enabled
        {
            // bool.ToString() writes "True" or "False", and Convert.ToBoolean reads either back
            // without regard to case.
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        [Setting("2.5")]
        public virtual double BlurScreenTimeout
        {
            // Both directions use the invariant culture, so "2.5" keeps a dot as its decimal
            // separator whatever the machine's locale.
            get { return Convert.ToDouble(GetPropertyValue(), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("2")]
        public virtual double BlurScreenPresenceTimeout
        {
            get { return Convert.ToDouble(GetPropertyValue(), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("150")]
        public virtual int SnoozeWindowCloseTimeoutInMs
        {
            // Convert.ToInt32 throws a FormatException if the stored string is not a whole number,
            // for example "150.5".
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("300")]
        public virtual int SnoozeTimeout
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("1800")]
        public virtual int ProlongedSnoozeTimeout
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("250")]
        public virtual int BlurScreenAnimationInMs
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("100")]
        public virtual int UnBlurScreenAnimationInMs
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// This value is returned exactly as stored, with no clamping to the 0..1 range that
        /// DimScreenSettings applies to its opacity.
        /// </summary>
        [Setting("0.8")]
        public virtual double SnoozeWindowOpacity
        {
            get { return Convert.ToDouble(GetPropertyValue(), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("2000")]
        public virtual int DelayBeforeShowingSnoozeWindowInMs
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("3000")]
        public virtual int SnoozeWindowAppearAnimationTimeInMs
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("5")]
        public virtual int SnoozeWithHidWithin
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("False")]
        public virtual bool IgnoreDisplayRequiredFlag
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// Null when the parameterless constructor was used.
        /// </summary>
        public virtual FaceIdSettings FaceId { get; private set; }

        public virtual HighPrivacyModeSettings HighPrivacyMode { get; private set; }
    }
}
