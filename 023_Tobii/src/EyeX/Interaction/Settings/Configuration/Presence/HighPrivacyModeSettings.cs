/*
 * Holds the high-privacy-mode settings, constrained to a single display or group and to a license.
 * An enum names the two mode values, but the Mode property stores a plain integer in the
 * string-backed store of SettingsBase.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    /// <summary>
    /// The two DisplayConfig flags are combined with a bitwise OR into one constraint value.
    /// </summary>
    [DisplayConfigConstraint(DisplayConfig = DisplayConfig.OneDisplayOrOneGroup | DisplayConfig.NoScreenDuplicatingOrOnlyGroupScreenDuplicating)]
    [LicenseConstraint(LicenseGuid = "757812e0-ebe0-4a99-8905-f633557a4a50", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    public sealed class HighPrivacyModeSettings : SettingsBase, IModuleSettings
    {
        /// <summary>
        /// The numbers match the values stored by Mode: 0 for Normal and 1 for High.
        /// </summary>
        public enum HighPrivacyMode { Normal = 0, High = 1 }

        public HighPrivacyModeSettings() : base(null)
        {
        }

        public HighPrivacyModeSettings(SettingsRoot root)
            : base(root)
        {
        }

        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString()); }
        }

        /// <summary>
        /// Mode is typed as an int rather than the enum, so callers must cast, and the setter
        /// accepts any integer, not only 0 or 1.
        /// </summary>
        [Setting("0")]
        public int Mode
        {
            get { return Convert.ToInt32(GetPropertyValue()); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture)); }
        }
    }
}
