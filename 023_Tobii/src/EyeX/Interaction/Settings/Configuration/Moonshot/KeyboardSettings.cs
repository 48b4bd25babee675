/*
 * Exposes one feature's settings as typed properties over the string-based store inherited from
 * SettingsBase. Each getter reads the stored string under the property's own name and converts it.
 * Each setter formats the value with the invariant culture and writes it back under that same
 * name. Instances keep no state of their own beyond the SettingsRoot handed to the constructor.
 * The class attributes declare gaze capability, highest-ever-connected gaze capability and a
 * license as conditions, each mapping an outcome to a ConstraintLevel.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Moonshot
{

    /// <summary>
    /// Without gaze capability the first condition yields Disabled and the second NotExposed; a
    /// missing license yields NotAvailable.
    /// </summary>
    [TrackingDeviceCapabilityEnablabilityConstraint(
        DeviceCapability = DeviceCapability.Gaze,
        FalseValue = ConstraintLevel.Disabled)]
    [HighestEverConnectedTrackingDeviceCapabilityConstraint(
       DeviceCapability = DeviceCapability.Gaze,
        FalseValue = ConstraintLevel.NotExposed,
        TrueValue = ConstraintLevel.Enabled)]
    [LicenseConstraint(
        LicenseGuid = "b1c0ac89-edab-48cc-8e61-ab26900f412e",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class KeyboardSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// Passes the shared root straight to SettingsBase.
        /// </summary>
        public KeyboardSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        /// <summary>
        /// Round trip: true is written as "True", and Convert.ToBoolean parses it back ignoring
        /// case; stored text other than true or false makes the getter throw FormatException.
        /// </summary>
        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(this.GetPropertyValue("Enabled")); }
            set { this.SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        [Setting("0")]
        public int Strategy
        {
            get { return Convert.ToInt32(this.GetPropertyValue("Strategy")); }
            set { this.SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Strategy"); }
        }

        /// <summary>
        /// There is no setter, so this class only reads the value. The invariant-culture parse
        /// means stored text "650.5" yields 650.5 whatever the machine's decimal separator.
        /// </summary>
        [Setting("650")]
        public double ZoneFadeInTimeMs
        {
            get { return Convert.ToDouble(GetPropertyValue("ZoneFadeInTimeMs"), CultureInfo.InvariantCulture); }
        }

        [Setting("500")]
        public double ZoneFadeOutTimeMs
        {
            get { return Convert.ToDouble(GetPropertyValue("ZoneFadeOutTimeMs"), CultureInfo.InvariantCulture); }
        }

        [Setting("50")]
        public double ZoneTimeBeforeFadeOutMs
        {
            get { return Convert.ToDouble(GetPropertyValue("ZoneTimeBeforeFadeOutMs"), CultureInfo.InvariantCulture); }
        }

        [Setting("50")]
        public double GazeFadeInTimeMs
        {
            get { return Convert.ToDouble(GetPropertyValue("GazeFadeInTimeMs"), CultureInfo.InvariantCulture); }
        }

        [Setting("0")]
        public double GazeTimeBeforeFadeOutMs
        {
            get { return Convert.ToDouble(GetPropertyValue("GazeTimeBeforeFadeOutMs"), CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Unlike the zone and gaze timings, the three presence timings have setters, and they
        /// write with the invariant culture so the getter's invariant parse reads back the same
        /// number.
        /// </summary>
        [Setting("150")]
        public double PresenceFadeInTimeMs
        {
            get { return Convert.ToDouble(GetPropertyValue("PresenceFadeInTimeMs"), CultureInfo.InvariantCulture); }
            set { this.SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "PresenceFadeInTimeMs"); }
        }

        [Setting("500")]
        public double PresenceFadeOutTimeMs
        {
            get { return Convert.ToDouble(GetPropertyValue("PresenceFadeOutTimeMs"), CultureInfo.InvariantCulture); }
            set { this.SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "PresenceFadeOutTimeMs"); }
        }

        [Setting("3000")]
        public double PresenceTimeBeforeFadeOutMs
        {
            get { return Convert.ToDouble(GetPropertyValue("PresenceTimeBeforeFadeOutMs"), CultureInfo.InvariantCulture); }
            set { this.SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "PresenceTimeBeforeFadeOutMs"); }
        }
    }
}
