using System;
using System.IO;
using System.Reflection;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Folders and file names of the update notifier. Its data lives in the common application
    /// data folder, shared by the elevated and the unelevated notifier; older versions kept it in
    /// the user's roaming folder.
    /// </summary>
    public static class PathsAndConstants
    {
        private const string CompanyFolderName = "Tobii";
        private const string DownloadsFolderName = "Downloads";

        public const string UpdateNotifierStateFile = "state.xml";

        /// <summary>
        /// The helper program that starts the notifier again unelevated after an elevated install.
        /// </summary>
        public const string UpdateNotifierUnelevatedApplicationName = "UpdateNotifierUnelevatedStarter.exe";

        private const string UpdateNotifierUnelevatedSignalFileName = "UnelevatedRestartDone.txt";

        public static string UpdateNotifierUnelevatedApplicationPath
        {
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, UpdateNotifierUnelevatedApplicationName); }
        }

        /// <summary>
        /// Written when the install is done, so the helper program does not start the notifier again.
        /// </summary>
        public static string UpdateNotifierUnelevatedSignalFilePath
        {
            get { return Path.Combine(Path.GetTempPath(), UpdateNotifierUnelevatedSignalFileName); }
        }

        public static string GetAppDataFolder(string productName)
        {
            return CreateFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyFolderName, productName));
        }

        public static string GetLegacyAppDataFolder(string productName)
        {
            return CreateFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyFolderName, productName));
        }

        /// <summary>
        /// The folder the software's installers are downloaded to; with current, the subfolder for
        /// its recommended version.
        /// </summary>
        public static string GetUpdateNotifierDownloadFolder(Software software, bool current, string productName)
        {
            var folder = Path.Combine(GetAppDataFolder(productName), DownloadsFolderName, software.Name);
            if (current && software.RecommendedVersion != null)
            {
                folder = Path.Combine(folder, software.RecommendedVersion.VersionAsString);
            }

            return CreateFolder(folder);
        }

        /// <summary>
        /// The product's folder in the user's start menu programs.
        /// </summary>
        public static string GetUpdateNotifierStartMenuShortcutFolder(string productName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), productName);
        }

        private static string CreateFolder(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
