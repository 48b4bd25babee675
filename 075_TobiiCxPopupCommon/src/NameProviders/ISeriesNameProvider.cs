/*
 * Supplies fixed I-Series product names, event log source names, an executable name and registry
 * subkey paths through the INameProvider properties, each returning a compile-time constant. The
 * update notifier task name and task file properties and both welcome center properties return an
 * empty string; every other property returns one of the constants declared below.
 */
namespace Tobii.Cx.Popup.Common.NameProviders
{
    /// <summary>
    /// The name provider for the I-Series product system.
    /// </summary>
    public class ISeriesNameProvider : INameProvider
    {
        /// <summary>
        /// Folder name returned by ProductStartMenuFolderName.
        /// </summary>
        private const string ProductStartMenuFolderNameField = "I-Series";

        private const string UpdateNotifierProductNameField = "I-Series Update Notifier";
        private const string UpdateNotifierRunRegistryValueNameField = "ISeriesUpdateNotifier";
        /// <summary>
        /// The event log source name reuses the product name constant, so renaming the product also
        /// renames the log source; the welcome guide pair below follows the same pattern.
        /// </summary>
        private const string UpdateNotifierEventLogSourceNameField = UpdateNotifierProductNameField;
        /// <summary>
        /// Executable file name with its extension, kept separate from the Run registry value name
        /// above, which has no extension.
        /// </summary>
        private const string UpdateNotifierExecutableNameField = "ISeriesUpdateNotifier.exe";

        private const string WelcomeGuideProductNameField = "I-Series Welcome Guide";
        private const string WelcomeGuideEventLogSourceNameField = WelcomeGuideProductNameField;

        /// <summary>
        /// Relative subkey paths with escaped backslashes; this class names no hive, so the caller
        /// decides which registry root they are opened under.
        /// </summary>
        private const string RegistrySubKeyUpdateNotifierField = "Software\\Tobii\\I-Series\\Update Notifier";
        private const string RegistrySubKeyWelcomeGuideField = "Software\\Tobii\\I-Series\\Welcome Guide";
        private const string RegistrySubKeyVipField = "Software\\Tobii\\I-Series\\Registration";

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
        public string WelcomeGuideProductName => WelcomeGuideProductNameField;

        /// <inheritdoc />
        public string WelcomeGuideEventLogSourceName => WelcomeGuideEventLogSourceNameField;

        /// <inheritdoc />
        public string WelcomeCenterProductName => string.Empty;

        /// <inheritdoc />
        public string WelcomeCenterEventLogSourceName => string.Empty;

        /// <inheritdoc />
        public string RegistrySubKeyUpdateNotifier => RegistrySubKeyUpdateNotifierField;

        /// <inheritdoc />
        public string RegistrySubKeyWelcomeGuide => RegistrySubKeyWelcomeGuideField;

        /// <inheritdoc />
        public string RegistrySubKeyVip => RegistrySubKeyVipField;
    }
}
