using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Settings.Emulation
{
    /// <summary>
    /// A stored "True" or "False" forces the license answer for all features, and null leaves real
    /// license checks in effect.
    /// </summary>
    public class LicenseEmulation : SettingsBase
    {
        public LicenseEmulation(SettingsRoot settingsRoot) : base(settingsRoot) {}

        /// <summary>
        /// Emulates that we have license for all features. Doesn't emulate when empty string.
        /// </summary>
        [EmulatedSetting("", Description = "Emulates that we have license for all features. Doesn't emulate when empty string.")]
        public virtual bool? HasAllFeatureLicenses
        {
            get
            {
                bool b;
                return bool.TryParse(GetPropertyValue(), out b) ? (bool?)b : null;
            }
            set { SetPropertyValue(value.ToString()); }
        }
    }
}
