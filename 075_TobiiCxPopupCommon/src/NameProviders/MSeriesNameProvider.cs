/*
 * Supplies the M-Series start menu folder name, welcome guide names and the welcome guide and
 * registration registry subkeys through INameProvider. Every update notifier and welcome center
 * property, including the update notifier registry subkey, returns an empty string, so only five
 * properties in this class return an M-Series value.
 */
namespace Tobii.Cx.Popup.Common.NameProviders
{
    /// <summary>
    /// The name provider for the M-Series product system.
    /// </summary>
    public class MSeriesNameProvider : INameProvider
    {
        private const string ProductStartMenuFolderNameField = "M-Series";

        private const string WelcomeGuideProductNameField = "M-Series Welcome Guide";
        /// <summary>
        /// The event log source name is the product name constant itself, so the two always match.
        /// </summary>
        private const string WelcomeGuideEventLogSourceNameField = WelcomeGuideProductNameField;

        /// <summary>
        /// Relative subkey paths; the registry root they are opened under is chosen by the caller,
        /// not here.
        /// </summary>
        private const string RegistrySubKeyWelcomeGuideField = "Software\\Tobii\\M-Series\\Welcome Guide";
        private const string RegistrySubKeyVipField = "Software\\Tobii\\M-Series\\Registration";

        /// <inheritdoc />
        public string ProductStartMenuFolderName => ProductStartMenuFolderNameField;

        /// <inheritdoc />
        public string RegistrySubKeyWelcomeGuide => RegistrySubKeyWelcomeGuideField;

        /// <inheritdoc />
        public string RegistrySubKeyVip => RegistrySubKeyVipField;

        /// <inheritdoc />
        public string WelcomeGuideProductName => WelcomeGuideProductNameField;

        /// <inheritdoc />
        public string WelcomeGuideEventLogSourceName => WelcomeGuideEventLogSourceNameField;

        /// <inheritdoc />
        public string UpdateNotifierProductName => string.Empty;

        /// <inheritdoc />
        public string UpdateNotifierRunRegistryValueName => string.Empty;

        /// <inheritdoc />
        public string UpdateNotifierTaskName => string.Empty;

        /// <inheritdoc />
        public string UpdateNotifierTaskFile => string.Empty;

        /// <inheritdoc />
        public string UpdateNotifierEventLogSourceName => string.Empty;

        /// <inheritdoc />
        public string UpdateNotifierExecutableName => string.Empty;

        /// <inheritdoc />
        public string WelcomeCenterProductName => string.Empty;

        /// <inheritdoc />
        public string WelcomeCenterEventLogSourceName => string.Empty;

        /// <inheritdoc />
        public string RegistrySubKeyUpdateNotifier => string.Empty;
    }
}
