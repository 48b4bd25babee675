namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    using System;
    using System.Globalization;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.EyeX.Interaction.Settings.Framework;

    /// <summary>
    /// Configuration settings for the AppSwitcher module.
    /// </summary>
    [WindowsVersionConstraint(WindowsMinVersion = WindowsVersionEnum.Win8_1,
        WindowsMaxVersion = WindowsVersionEnum.Win8_1)]
    [LicenseConstraint(LicenseGuid = "53953a3a-07ad-4f85-8c64-058bb6a3b7e5",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class AppSwitcherSettings : SettingsBase, IModuleSettings
    {
        public AppSwitcherSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
            // Shares the root with its parent, so AltTab values sit in the same store.
            AltTab = new AltTabSettings(settingsRoot);
        }

        /// <summary>
        /// Configuration settings for the AltTab sub-feature.
        /// </summary>
        public AltTabSettings AltTab { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the AppSwitcher module is running.
        /// </summary>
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
