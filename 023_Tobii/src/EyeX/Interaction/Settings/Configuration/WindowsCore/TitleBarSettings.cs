using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Configuration settings for the TitleBar feature of the WindowsCore module.
    /// </summary>
    public class TitleBarSettings : SettingsBase, IFeatureSettings
    {
        /// <summary>
        /// Has no constraints of its own, so it depends on WindowsCore.
        /// </summary>
        public TitleBarSettings(SettingsRoot settingsRoot) : base(settingsRoot) { }

        /// <summary>
        /// Gets or sets a value indicating whether the TitleBar feature is running when the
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

        /// <summary>
        /// Gets or sets how long to wait between invalidating the same button in the
        /// TitleBar while the window's size is changing.
        /// </summary>
        [Setting("750")]
        public int PauseBetweenInvalidation
        {
            // The value is in milliseconds; with the default, a button is invalidated no more than
            // once every 750 ms while the window is being resized.
            get { return Int32.Parse(GetPropertyValue(nameof(PauseBetweenInvalidation))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(PauseBetweenInvalidation));
            }
        }
    }
}
