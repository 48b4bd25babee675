/*
 * Exposes a download wait timeout in milliseconds and an on/off flag as typed properties over text
 * values kept through the SettingsBase accessors. Each read converts the stored text, and each
 * write stores the value's text under the property's own name.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    [LicenseConstraint(LicenseGuid = "CB9BB06B-4E47-49BD-AFA0-A7F3A8FB26E1",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class ExperienceAppLauncherSettings : SettingsBase, IFeatureSettings
    {
        public ExperienceAppLauncherSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        [Setting("10000")]
        public int WaitForDownloadTimeoutMs
        {
            // Convert.ToInt32 turns a null stored value into 0 and throws FormatException for
            // non-numeric text.
            get { return Convert.ToInt32(GetPropertyValue(nameof(WaitForDownloadTimeoutMs))); }
            set { SetPropertyValue(value.ToString(), nameof(WaitForDownloadTimeoutMs)); }
        }
        
        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), nameof(Enabled));
            }
        }
    }
}
