using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// Has no Enabled setting and no constraints, so it is always present.
    /// </summary>
    public class LocalizationSettings : SettingsBase
    {
        #region Constructors

        public LocalizationSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the current culture info as a string.
        /// </summary>
        [Setting("")]
        public string CultureInfo { get { return GetPropertyValue(nameof(CultureInfo)); } }

        /// <summary>
        /// Dummy property for testing purposes.
        /// </summary>
        [Setting("dummy")]
        public string TestDummyString { get { return GetPropertyValue(nameof(TestDummyString)); }
            // The same store is used for test and production values.
            set { SetPropertyValue(value, nameof(TestDummyString)); } }

        #endregion Properties
    }
}
