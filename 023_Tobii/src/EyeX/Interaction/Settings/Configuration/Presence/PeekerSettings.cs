/*
 * Holds the peeker-detection settings: two flags and five double timings, all kept as strings by
 * SettingsBase. The doubles are read and written with the invariant culture, so a value such as
 * "0.01" keeps its dot on every locale. The attributes constrain availability by display
 * configuration, license and display status. Unlike PeekerMapSettings, there is no
 * device-capability constraint.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [DisplayConfigConstraint(DisplayConfig = DisplayConfig.OneDisplayOrOneGroup | DisplayConfig.NoScreenDuplicatingOrOnlyGroupScreenDuplicating)]
    [LicenseConstraint(LicenseGuid = "f106b71f-9d1e-4a2a-b529-486bf73fdbcd", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [DisplayStatusConstraint(DisplayStatus = DisplayStatus.On, TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.Disabled)]
    public class PeekerSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// This is the only constructor, so every instance needs a root.
        /// </summary>
        public PeekerSettings(SettingsRoot root) : base(root)
        {
        }

        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        [Setting("False")]
        public bool WhenPresent
        {
            // This is a second flag beside Enabled. It is read through the same "True"/"False"
            // conversion, and nothing in this class combines the two flags.
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// Fractional values are allowed. The setter writes them with the invariant culture, so
        /// 0.01 is stored as "0.01".
        /// </summary>
        [Setting("0.01")]
        public virtual double UserTurnedAwayTimeout
        {
            get { return Convert.ToDouble(GetPropertyValue(), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("0.5")]
        public virtual double PeekersDetectedTimeout
        {
            get { return Convert.ToDouble(GetPropertyValue(), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("1")]
        public virtual double GotoPresenceTimeout
        {
            get { return Convert.ToDouble(GetPropertyValue(), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("3")]
        public virtual double ExitCollaborationStateTimeout
        {
            get { return Convert.ToDouble(GetPropertyValue(), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Because the value is a double, "1" is read back as 1.0, and the class does not constrain
        /// its range.
        /// </summary>
        [Setting("1")]
        public virtual double TimerTickInterval
        {
            get { return Convert.ToDouble(GetPropertyValue(), CultureInfo.InvariantCulture); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("False")]
        public virtual bool IgnoreDisplayRequiredFlag
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }
    }
}
