/*
 * Feature settings object gated only by a license constraint.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Presence
{
    [LicenseConstraint(
        LicenseGuid = "88e1613d-4ce4-498b-8ee0-d109bc71121b",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class WindowsHelloSettings : SettingsBase, IFeatureSettings
    {
        public WindowsHelloSettings(SettingsRoot root)
            : base(root)
        {
        }

        /// <summary>
        /// Nothing assigns this get-only auto-property, so it keeps the bool default false and,
        /// unlike the other Enabled flags, never reads the settings store.
        /// </summary>
        public bool Enabled { get; }
    }
}
