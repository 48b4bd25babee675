/*
 * Holds the on/off flag of a feature whose availability the class attributes tie to a license, a
 * minimum Windows 10 release (1809) and the display being on. The value passes through
 * SettingsBase as text, written by bool.ToString and parsed by Convert.ToBoolean on every read.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.FoveatedPrivacy
{
    [LicenseConstraint(LicenseGuid = "EA107233-6DD5-40CE-BA7A-844B49CA34C9", TrueValue = ConstraintLevel.Enabled, FalseValue = ConstraintLevel.NotAvailable)]
    [WindowsVersionConstraint(WindowsMinVersion = WindowsVersionEnum.Windows10_v1809)]
    [DisplayStatusConstraint(DisplayStatus = DisplayStatus.On, TrueValue= ConstraintLevel.Enabled, FalseValue= ConstraintLevel.Disabled)]
    public class FoveatedPrivacySettings : SettingsBase, IFeatureSettings
    {
        public FoveatedPrivacySettings(SettingsRoot root) : base(root)
        {
        }

        [Setting("False")]
        public bool Enabled
        {

            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(), "Enabled"); }
        }
    }
}
