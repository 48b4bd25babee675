/*
 * Holds one persisted bool flag whose availability depends on a license check. A passing check
 * maps to Enabled and a failing one to NotAvailable. The value is stored under "Enabled", with
 * "True" as its declared default.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [LicenseConstraint(LicenseGuid = "36c8e9fb-e926-4f91-890a-5e524e2e18b0",
        TrueValue = AvailabilityControl.ConstraintLevel.Enabled,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class HasHighestPrivacyMode : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// Passes a null root to the base class, so this instance is not bound to any settings
        /// root.
        /// </summary>
        public HasHighestPrivacyMode()
            : base(null)
        { }

        public HasHighestPrivacyMode(SettingsRoot root)
            : base(root)
        { }

        /// <summary>
        /// Declared virtual, so a subclass can replace both the read and the write of the flag.
        /// </summary>
        [Setting("True")]
        public virtual bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }
    }
}
