/*
 * Stores one Enabled switch for a feature that the class attributes tie to a license check and to
 * the battery-saver state. The flag passes through SettingsBase as text: the setter writes
 * bool.ToString, which is always "True" or "False", and the getter parses that back with
 * Convert.ToBoolean on every read.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Attention
{
    [LicenseConstraint(LicenseGuid = "6e0fb53e-c9e2-47e1-b053-a9839ed310a6", TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    [BatterySaverConstraint(BatterySaverStatus = BatterySaverStatus.Off, TrueValue = AvailabilityControl.ConstraintLevel.Enabled, FalseValue = AvailabilityControl.ConstraintLevel.Disabled)]
    public class WindowLookToMoveSettings : SettingsBase, IFeatureSettings
    {
        public WindowLookToMoveSettings(): base(null)
        {
        }

        public WindowLookToMoveSettings(SettingsRoot root) : base(root)
        {
        }

        [Setting("True")]
        public virtual bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }


    }
}
