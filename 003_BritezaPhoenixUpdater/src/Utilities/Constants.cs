/*
 * Holds fixed text for the company name, the logger name, and the service's name, display name and
 * description.
 */
namespace Briteza.Phoenix.Updater.Utilities
{
    /// <summary>
    /// Defines constant values.
    /// </summary>
    public static class Constants
    {
        public const string ZalreRiaCompany = "Tobii Peltemex";

        public const string LoggerName = "Briteza.ComputerControl.Updater";

        // Service defaults
        public const string ServiceName = "Briteza.ComputerControl.Updater";

        public const string DisplayName = "Tobii Peltemex Computer Control Updater Service";

        public const string Description = "Tobii Peltemex Computer Control Updater Service";
    }
}
