/*
 * Holds the lock-windows settings, an on/off flag and a timeout, both kept as strings by
 * SettingsBase. A license constraint and the multi-monitor or single-monitor presence constraint
 * control whether the settings are available.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [LicenseConstraint(LicenseGuid = "c2e7d29b-2ee4-410a-bc7a-48a98b223ca8", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [MultiMonitorPresenceOrSingleMonitorUserPresenceConstraint]
    public class LockWindowsSettings : SettingsBase, IFeatureSettings
    {
        public LockWindowsSettings() : base(null)
        {
        }

        public LockWindowsSettings(SettingsRoot root) : base(root)
        {
        }

        /// <summary>
        /// Unlike LockWindowsTimeoutS, this property is not virtual, so a derived class cannot
        /// override it.
        /// </summary>
        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        [Setting("45")]
        public virtual int LockWindowsTimeoutS
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            // Whole numbers are written with the invariant culture, so 45 is stored as "45".
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }
    }
}
