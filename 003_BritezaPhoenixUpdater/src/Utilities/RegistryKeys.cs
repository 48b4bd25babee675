/*
 * Names the registry values the updater shares under HKEY_LOCAL_MACHINE. Installed paths and the
 * MSI version sit under the application's key; the updater path, service name, update flags and
 * server URL sit under the updater service's key. Unlike Paths, each property reads or writes the
 * registry on every access, so values reflect the registry at the time of the call.
 */
using Microsoft.Win32;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Utilities
{
    internal static class RegistryKeys
    {
        /// <summary>
        /// Key names depend on ProductType; for example, Production gives the subkey Computer
        /// Control under the vendor folder in Software.
        /// </summary>
        private static readonly string ApplicationRegistryPath = $@"Software\Tobii Peltemex\{ProductType.ApplicationRegistryPath}";
        private static readonly string UpdaterServiceRegistryPath = $@"Software\Tobii Peltemex\{ProductType.UpdaterServiceRegistryPath}";

        private const string ServerUrlRegistryValue = "ServerUrl";
        private const string UpdaterPathRegistryValue = "UpdaterPath";
        private const string LauncherPathRegistryValue = "LauncherPath";
        private const string ApplicationPathRegistryValue = "ApplicationPath";
        private const string IsUpdateAvailableRegistryValue = "IsUpdateAvailable";
        private const string IsUpdateInProgressRegistryValue = "IsUpdateInProgress";
        private const string UpdaterServiceNameRegistryValue = "UpdaterServiceName";
        private const string InstalledMsiVersionRegistryValue = "InstalledMsiVersion";

        /// <summary>
        /// A missing key gives an empty string; a missing value gives null.
        /// </summary>
        public static string ApplicationPath => ApplicationRegistryPath.ReadRegistryKey(ApplicationPathRegistryValue);
        public static string InstalledMsiVersion
        {
            get => ApplicationRegistryPath.ReadRegistryKey(InstalledMsiVersionRegistryValue);
            // Writes nothing if the application key doesn't exist.
            set => ApplicationRegistryPath.WriteRegistryKey(InstalledMsiVersionRegistryValue, value);
        }
        public static string LauncherPath => ApplicationRegistryPath.ReadRegistryKey(LauncherPathRegistryValue);

        public static string UpdaterPath => UpdaterServiceRegistryPath.ReadRegistryKey(UpdaterPathRegistryValue);
        public static string UpdaterServiceName => UpdaterServiceRegistryPath.ReadRegistryKey(UpdaterServiceNameRegistryValue);

        public static bool IsUpdateAvailable
        {
            get => UpdaterServiceRegistryPath.ReadRegistryKeyBoolean(IsUpdateAvailableRegistryValue);
            // Stored as the text True or False, which the getter parses back; a missing value
            // reads as false.
            set => UpdaterServiceRegistryPath.WriteRegistryKey(IsUpdateAvailableRegistryValue, value);
        }

        public static bool IsUpdateInProgress
        {
            get => UpdaterServiceRegistryPath.ReadRegistryKeyBoolean(IsUpdateInProgressRegistryValue);
            set => UpdaterServiceRegistryPath.WriteRegistryKey(IsUpdateInProgressRegistryValue, value);
        }

        public static string ServerUrl => UpdaterServiceRegistryPath.ReadRegistryKey(ServerUrlRegistryValue);
    }
}
