/*
 * Resolves every file and folder location the updater uses once, in the static constructor, so
 * registry changes after first use aren't seen. Installed application, launcher and updater paths
 * come from RegistryKeys, and names and the application folder are split off them. The data, log,
 * download and content folders are built under the machine's common application data folder, in a
 * subfolder chosen by ProductType.
 */
using System.IO;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Utilities
{
    public static class Paths
    {
        private const string DownloadsFolder = "Downloads";
        private const string ZipFolder = "Zip";
        private const string UpdateFolder = "Update";
        private const string InstallerFolder = "Installer";
        private const string ContentFolder = "Content";
        private const string NeuralClassifiersFolder = "Neural Classifiers";
        private const string LogsFolder = "Logs";

        static Paths()
        {
            ApplicationPath = RegistryKeys.ApplicationPath;
            LauncherPath = RegistryKeys.LauncherPath;
            UpdaterPath = RegistryKeys.UpdaterPath;

            // Empty-string defaults keep the properties non-null when the registry entries are
            // missing.
            ApplicationName = string.Empty;
            ApplicationFolderPath = string.Empty;

            LauncherName = string.Empty;
            UpdaterName = string.Empty;

            if (ApplicationPath.IsNotWhitespace())
            {
                // For example, C:\Apps\Control\app.exe gives name app.exe and folder
                // C:\Apps\Control.
                var applicationFileInfo = new FileInfo(ApplicationPath);
                ApplicationName = applicationFileInfo.Name;
                ApplicationFolderPath = applicationFileInfo.DirectoryName;
            }

            if (LauncherPath.IsNotWhitespace())
                LauncherName = new FileInfo(LauncherPath).Name;

            // Unlike the launcher, the updater name is only set when the file exists on disk.
            if (UpdaterPath.IsNotWhitespace() && File.Exists(UpdaterPath))
                UpdaterName = new FileInfo(UpdaterPath).Name;

            // Path.Combine throws on a null part. An unrecognised product type leaves
            // ApplicationRegistryPath null, so this constructor fails and every later use of Paths
            // throws TypeInitializationException.
            ProgramDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Tobii Peltemex", ProductType.ApplicationRegistryPath);

            LogsPath = Path.Combine(ProgramDataPath, LogsFolder);
            // Downloads holds Zip, Update, Installer and Content subfolders; content also has its
            // own folder beside Downloads.
            DownloadFolderPath = Path.Combine(ProgramDataPath, DownloadsFolder);
            DownloadZipPackageFolderPath = Path.Combine(DownloadFolderPath, ZipFolder);
            DownloadUpdatePackageFolderPath = Path.Combine(DownloadFolderPath, UpdateFolder);
            DownloadInstallerFolderPath = Path.Combine(DownloadFolderPath, InstallerFolder);
            DownloadContentFolderPath = Path.Combine(DownloadFolderPath, ContentFolder);

            ContentFolderPath = Path.Combine(ProgramDataPath, ContentFolder);
            ContentNeuralClassifiersFolderPath = Path.Combine(ContentFolderPath, NeuralClassifiersFolder);
        }

        // Application, installed on disk
        public static string ApplicationFolderPath { get; }
        public static string ApplicationPath { get; }
        public static string ApplicationName { get; }

        // Launcher, installed on disk
        public static string LauncherPath { get; }
        public static string LauncherName { get; }

        // Logs, used by the application
        public static string LogsPath { get; } 

        // Updater, installed on disk
        public static string UpdaterPath { get; }
        public static string UpdaterName { get; }

        // Downloaded data from the application
        public static string ProgramDataPath { get; }
        public static string DownloadFolderPath { get; }
        public static string DownloadZipPackageFolderPath { get; }
        public static string DownloadUpdatePackageFolderPath { get; }
        public static string DownloadInstallerFolderPath { get; }
        public static string DownloadContentFolderPath { get; }

        // Downloaded content
        public static string ContentFolderPath { get; }
        public static string ContentNeuralClassifiersFolderPath { get; }
    }
}
