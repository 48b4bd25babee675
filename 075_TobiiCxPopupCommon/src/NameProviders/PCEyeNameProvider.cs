/*
 * Supplies PCEye names for the update notifier, its event log source, Run registry value and
 * executable, plus the start menu folder and the update notifier and registration subkeys, through
 * INameProvider. The welcome guide, welcome center and update notifier task properties each return
 * an empty string. This is the reverse of the M-Series provider, which fills in the welcome guide
 * and leaves the update notifier empty.
 */
namespace Tobii.Cx.Popup.Common.NameProviders
{
    /// <summary>
    /// The name provider for the PCEye product system.
    /// </summary>
    public class PCEyeNameProvider : INameProvider
    {
        private const string ProductStartMenuFolderNameField = "PCEye";

        private const string UpdateNotifierProductNameField = "PCEye Update Notifier";
        /// <summary>
        /// Run value name without spaces or extension, unlike the product name and executable name
        /// beside it.
        /// </summary>
        private const string UpdateNotifierRunRegistryValueNameField = "PCEyeUpdateNotifier";
        /// <summary>
        /// Aliased to the product name, so the event log source and product name never differ.
        /// </summary>
        private const string UpdateNotifierEventLogSourceNameField = UpdateNotifierProductNameField;
        private const string UpdateNotifierExecutableNameField = "PCEyeUpdateNotifier.exe";

        /// <summary>
        /// Relative subkey paths; there is no welcome guide subkey, which matches the empty
        /// RegistrySubKeyWelcomeGuide below.
        /// </summary>
        private const string RegistrySubKeyUpdateNotifierField = "Software\\Tobii\\PCEye\\Update Notifier";
        private const string RegistrySubKeyVipField = "Software\\Tobii\\PCEye\\Registration";

        /// <inheritdoc />
        public string ProductStartMenuFolderName => ProductStartMenuFolderNameField;

        /// <inheritdoc />
        public string UpdateNotifierProductName => UpdateNotifierProductNameField;
        /// <inheritdoc />
        public string UpdateNotifierRunRegistryValueName => UpdateNotifierRunRegistryValueNameField;
        /// <inheritdoc />
        public string UpdateNotifierTaskName => string.Empty;
        /// <inheritdoc />
        public string UpdateNotifierTaskFile => string.Empty;
        /// <inheritdoc />
        public string UpdateNotifierEventLogSourceName => UpdateNotifierEventLogSourceNameField;
        /// <inheritdoc />
        public string UpdateNotifierExecutableName => UpdateNotifierExecutableNameField;
        /// <inheritdoc />
        public string WelcomeGuideProductName => string.Empty;
        /// <inheritdoc />
        public string WelcomeGuideEventLogSourceName => string.Empty;
        /// <inheritdoc />
        public string WelcomeCenterProductName => string.Empty;
        /// <inheritdoc />
        public string WelcomeCenterEventLogSourceName => string.Empty;
        /// <inheritdoc />
        public string RegistrySubKeyUpdateNotifier => RegistrySubKeyUpdateNotifierField;

        /// <inheritdoc />
        public string RegistrySubKeyWelcomeGuide => string.Empty;

        /// <inheritdoc />
        public string RegistrySubKeyVip => RegistrySubKeyVipField;
    }
}
