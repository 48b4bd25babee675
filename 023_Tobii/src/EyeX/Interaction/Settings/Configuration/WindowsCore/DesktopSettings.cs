using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Configuration settings for the Desktop feature of the WindowsCore module.
    /// </summary>
    public class DesktopSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// Has no constraints of its own and depends on the WindowsCore module's gating.
        /// </summary>
        public DesktopSettings(SettingsRoot settingsRoot) : base(settingsRoot) { }

        /// <summary>
        /// Gets or sets a value indicating whether the Desktop feature is running when the
        /// WindowsCore module is active.
        /// </summary>
        [Setting("True")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                           nameof(Enabled));
            }
        }
    }
}
