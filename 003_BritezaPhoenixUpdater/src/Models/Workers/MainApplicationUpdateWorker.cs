/*
 * Updates the main application in place from a zip package, keeping a backup of the current files
 * for rollback. Every public method except Update and Cleanup first refetches the server reply
 * into _serverVersion, which the private checks read. Downloading recreates the download folders,
 * fetches the zip, validates its checksum and unpacks it. Update refuses while the application
 * process runs. It then moves the current files into _backupDir, copies them into _updateDir,
 * copies the package over that copy, and moves the result back into the application folder. An
 * exception during that swap moves the backup back. The launcher is left out of backup and copy,
 * leaving it to LauncherUpdateWorker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Models.Client;
using Briteza.Phoenix.Updater.Models.Helpers;
using Briteza.Phoenix.Updater.Utilities;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Workers
{
    internal class MainApplicationUpdateWorker : IDownloadWorker, IUpdateWorker
    {
        private const string ClassId = nameof(MainApplicationUpdateWorker);
        private const string DownloadFileName = "UpdatePackage.zip";
        /// <summary>
        /// Both folders sit inside the application folder, so the backup step must skip _backupDir
        /// when emptying that folder.
        /// </summary>
        private const string BackupDirectoryName = "_backupDir";
        private const string TemporaryUpdateDirectoryName = "_updateDir";
        private readonly ILog _log;
        private readonly IServiceClient _client;
        private readonly IVersionReaderHelper _versionReader;
        private ServerVersionResponse _serverVersion;

        // Paths
        private readonly string _downloadedFile;
        /// <summary>
        /// The launcher's path inside the unpacked package. Copy skips exactly this file.
        /// </summary>
        private readonly string _downloadedLauncherPath;
        private readonly string _backupDirectoryPath;
        private readonly string _temporaryUpdateDirectoryPath;


        public MainApplicationUpdateWorker(ILog log, IServiceClient client)
        {
            _log = log;
            _client = client;

            _versionReader = new VersionReaderHelper(_log);

            // Initialize paths
            _downloadedFile = Path.Combine(Paths.DownloadZipPackageFolderPath, DownloadFileName);
            _downloadedLauncherPath = Path.Combine(Paths.DownloadUpdatePackageFolderPath, Paths.LauncherName);
            _backupDirectoryPath = Path.Combine(Paths.ApplicationFolderPath, BackupDirectoryName);
            _temporaryUpdateDirectoryPath = Path.Combine(Paths.ApplicationFolderPath, TemporaryUpdateDirectoryName);
        }

        public bool CheckIfUpdateIsAvailable()
        {
            _serverVersion = GetServerVersion();

            return CheckServerVersion() && CheckIfInstalledVersionIsDifferent();
        }

        public bool CheckIfUpdateIsDownloadedAndPending()
        {
            _serverVersion = GetServerVersion();

            // Evaluated left to right with short-circuiting. CheckDownloadedVersion may call
            // Cleanup and delete both download folders when the versions differ.
            return RegistryKeys.IsUpdateAvailable
                   && Directory.Exists(Paths.DownloadUpdatePackageFolderPath)
                   && CheckServerVersion()
                   && CheckDownloadedVersion();
        }

        public bool DownloadAndPrepareFiles()
        {
            _serverVersion = GetServerVersion();

            if (!CheckServerVersion())
            {
                return false;
            }

            // An unpacked package matching the server version skips the download. A mismatching
            // one is deleted inside CheckDownloadedVersion first.
            if (CheckDownloadedVersion())
            {
                _log.DebugCallerData(ClassId, "Update binaries are already downloaded and ready.");
                return true;
            }

            // Each step runs only if the previous one succeeded. The later checks inspect the
            // unpacked folder, not the zip.
            return DownloadServerFiles() && ValidateDownloadedServerFiles() && UnzipServerFiles();
        }

        public bool Cleanup()
        {
            _log.DebugCallerData(ClassId, "");
            try
            {
                // Removes the zip folder and the unpacked package, including the new launcher that
                // LauncherUpdateWorker reads from it.
                Paths.DownloadZipPackageFolderPath.DeleteDirectory(); 
                Paths.DownloadUpdatePackageFolderPath.DeleteDirectory(); 
                return true;
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, "Exception during cleanup!", ex);
                return false;
            }
        }

        public bool Update()
        {
            if (CheckIfProcessIsRunning())
            {
                _log.DebugCallerData(ClassId, "Skip: Application is running");
                return false;
            }

            return UpdateMainApplication();
        }


        private bool CheckServerVersion()
        {
            if (_serverVersion == null || _serverVersion.Version.IsWhitespace())
            {
                _log.WarnCallerData(ClassId, "Invalid version!");
                return false;
            }

            return true;
        }

        private bool CheckIfInstalledVersionIsDifferent()
        {
            var installingVersion = GetInstalledVersion();

            if (AppSettings.IgnoreLocalBuild && installingVersion.IsLocalBuildVersion())
            {
                _log.DebugCallerData(ClassId, "Skip: Installed version is local build version.");
                return false;
            }
            // Plain equality, so a server version that converts lower than the installed one still
            // counts as an update. For example, server 2.0 against installed 2.1 returns true. The
            // installer worker instead requires a strictly higher version.
            if (_serverVersion.Version.ToVersion() == installingVersion)
            {
                _log.DebugCallerData(ClassId, "Skip: Server version is equal.");
                return false;
            }

            return true;
        }

        private bool CheckDownloadedVersion()
        {
            // Skip the check if the package has no executable but other files
            if (!File.Exists(Path.Combine(Paths.DownloadUpdatePackageFolderPath, Paths.ApplicationName))
                && !Paths.DownloadUpdatePackageFolderPath.IsDirectoryEmpty())
            {
                // A package with other files but no application executable is accepted without a
                // version check. Only an empty folder, or one containing the executable, reaches
                // the comparison.
                return true;
            }

            var downloadedVersion = GetDownloadedVersion();

            if (_serverVersion.Version.ToVersion() != downloadedVersion)
            {
                _log.DebugCallerData(ClassId, "Downloaded version are different!");
                // Deletes both download folders, so DownloadAndPrepareFiles fetches again.
                Cleanup();
                return false;
            }

            return true;
        }

        private bool DownloadServerFiles()
        {
            _log.DebugCallerData(ClassId, $"ServerFilePath=[{_serverVersion.Url}]");

            // Starting from empty folders keeps stale files out of the package. It also lets
            // ExtractToDirectory run, since that overload does not overwrite existing files.
            Paths.DownloadZipPackageFolderPath.RecreateDirectory();
            Paths.DownloadUpdatePackageFolderPath.RecreateDirectory();

            try
            {
                _client.DownloadFile(_serverVersion.Url, _downloadedFile);
                _log.DebugCallerData(ClassId, $"Downloaded file=[{_downloadedFile}]");
                return true;
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, "Exception during downloading files!", ex);
                return false;
            }
        }

        private bool ValidateDownloadedServerFiles()
        {
            if (!File.Exists(_downloadedFile))
            {
                _log.WarnCallerData(ClassId, "File doesn't exist!");
                return false;
            }

            if (string.IsNullOrWhiteSpace(_serverVersion.Checksum))
            {
                _log.WarnCallerData(ClassId, "No checksum from server, ignoring validation.");
                return true;
            }

            if (!_downloadedFile.HasMatchingChecksum(_serverVersion.Checksum))
            {
                _log.WarnCallerData(ClassId, "Checksum validation failed, cleanup.");
                Cleanup();
                return false;
            }

            return true;
        }

        private bool CheckIfProcessIsRunning()
        {
            var processName = Paths.ApplicationName.Replace(".exe", string.Empty);
            var isRunning = processName.IsProcessRunning();
            _log.DebugCallerData(ClassId, $"Application process running check. Process=[{processName}]. IsRunning=[{isRunning}].");
            return isRunning;
        }

        private bool UpdateMainApplication()
        {
            _log.DebugCallerData(ClassId, "Updating.");

            // The steps short-circuit in this order. Leftover temporary folders are cleared first.
            // The backup then empties the application folder, except the launcher and _backupDir.
            // The temporary copy is taken from the backup, because the originals are no longer in
            // place.
            if (!CleanupTemporaryFolders() || !BackupMainApplication() || !CreateTemporaryUpdateCopyOfMainApplication())
            {
                _log.WarnCallerData(ClassId, "Update failed during preparation!");
                return false;
            }

            // Set only when the rollback fails, so that finally keeps _backupDir instead of
            // deleting the only copy of the old files.
            var restoreFailed = false;
            try
            {
                _log.DebugCallerData(ClassId, "Copying new files over the temporary copy.");
                // Copy the new files into the temporary copy
                Copy(Paths.DownloadUpdatePackageFolderPath, _temporaryUpdateDirectoryPath);

                _log.DebugCallerData(ClassId, "Moving the updated files back to main folder.");
                // Move the updated files into the main APP folder
                MoveDirectoryContent(_temporaryUpdateDirectoryPath, Paths.ApplicationFolderPath);

                // Reads the version from the freshly moved executable and records it in ARP. An
                // ARP failure is only logged and does not fail the update.
                var version = _versionReader.ReadVersionFromAssembly(Paths.ApplicationPath);

                if (ArpUtilities.UpdateArpVersion(_log, ProductType.InstalledName, version))
                {
                    _log.InfoCallerData(ClassId, $"Updated ARP version to {version}.");
                }
                else
                {
                    _log.ErrorCallerData(ClassId, "Unable to update ARP version!");
                }

                _log.InfoCallerData(ClassId, $"Update done. Application updated to version: [{_serverVersion.Version}].");
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, $"Failed to update main application!", ex);

                // Restore backup

                if (!RestoreBackup())
                {
                    restoreFailed = true;
                    _log.ErrorCallerData(ClassId, $"Failed to restore backup, application might be corrupted!");
                }
                // Returns false whether or not the rollback worked. The finally block still runs
                // before the return.
                return false;
            }
            finally
            {
                _log.DebugCallerData(ClassId, "Cleaning up.");
                // Cleanup temporary folders
                if (!restoreFailed)
                {
                    // Deletes _backupDir and _updateDir after a success or a successful rollback.
                    CleanupTemporaryFolders();
                }
            }

            return true;
        }

        private bool BackupMainApplication()
        {
            try
            {
                _backupDirectoryPath.CreateDirectory();

                // Skips the launcher, which LauncherUpdateWorker handles, and the backup folder
                // itself, which sits inside the folder being emptied.
                MoveDirectoryContent(Paths.ApplicationFolderPath, _backupDirectoryPath, new[] {Paths.LauncherName}, new[] { BackupDirectoryName });
                return true;
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, $"Failed to backup current files!", ex);
                // Moves back whatever was already moved. The backup folder is deleted only if that
                // works, so a partial backup survives a failed rollback.
                if (RestoreBackup())
                {
                    _backupDirectoryPath.DeleteDirectory();
                }
                return false;
            }
        }

        private bool CleanupTemporaryFolders()
        {
            try
            {
                // The single & makes both deletions run even if the first returns false. The
                // result is true only when both succeed.
                return _backupDirectoryPath.DeleteDirectory()
                       & _temporaryUpdateDirectoryPath.DeleteDirectory();
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, $"Failed to clear the backup! The application might be in a corrupted state!", ex);
                return false;
            }
        }

        private bool RestoreBackup()
        {
            try
            {
                // Moves every backed-up file and folder back, with no skip lists.
                MoveDirectoryContent(_backupDirectoryPath, Paths.ApplicationFolderPath);
                return true;
            }
            catch (Exception ex)
            {
                _log.ErrorCallerData(ClassId, $"Failed to rollback the backup! The application might be in a corrupted state!", ex);
                return false;
            }
        }

        private bool CreateTemporaryUpdateCopyOfMainApplication()
        {
            try
            {
                _temporaryUpdateDirectoryPath.CreateDirectory();
                // Copies from the backup because BackupMainApplication has already moved the
                // originals out of the application folder.
                Copy(_backupDirectoryPath, _temporaryUpdateDirectoryPath);
                return true;
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, $"Failed to create temporary copy of main application!", ex);
                // Removes the partially filled copy before reporting failure.
                _temporaryUpdateDirectoryPath.DeleteDirectory();
                return false;
            }
        }

        private ServerVersionResponse GetServerVersion()
        {
            return _client.GetCurrentVersion();
        }

        private Version GetDownloadedVersion()
        {
            // The executable inside the unpacked package. Its assembly version is compared with
            // the server's.
            var path = Path.Combine(Paths.DownloadUpdatePackageFolderPath, Paths.ApplicationName);
            var versionData = _versionReader.ReadVersionFromAssembly(path);
            _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{versionData}]");
            return versionData;
        }

        private Version GetInstalledVersion()
        {
            // Read from the executable in the application folder, unlike the installer worker,
            // which uses a registry value.
            var path = Paths.ApplicationPath;
            var versionData = _versionReader.ReadVersionFromAssembly(path);
            _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{versionData}]");

            return versionData;
        }

        private bool UnzipServerFiles()
        {
            try
            {
                _log.DebugCallerData(ClassId, "Unzip " + _downloadedFile + " to " + Paths.DownloadUpdatePackageFolderPath);
                System.IO.Compression.ZipFile.ExtractToDirectory(_downloadedFile, Paths.DownloadUpdatePackageFolderPath);
                // The zip is deleted only after a successful extract. The unpacked folder is what
                // the pending check looks for.
                File.Delete(_downloadedFile);
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, "Exception during unzipping files!", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves only the top-level entries of from, and each folder moves with its whole subtree.
        /// Skip lists match names case-insensitively, and null skips nothing. MoveTo throws if the
        /// target name already exists.
        /// </summary>
        private void MoveDirectoryContent(string from, string to, IEnumerable<string> filesToSkip = null, IEnumerable<string> directoriesToSkip = null)
        {
            var directoryInfo = new DirectoryInfo(from);
            foreach (var file in directoryInfo.EnumerateFiles())
            {
                if (filesToSkip == null || !filesToSkip.Any(e => file.Name.Equals(e, StringComparison.OrdinalIgnoreCase)))
                {
                    file.MoveTo(Path.Combine(to, file.Name));
                }
            }

            foreach (var dir in directoryInfo.EnumerateDirectories())
            {
                if (directoriesToSkip == null || !directoriesToSkip.Any(e => dir.Name.Equals(e, StringComparison.OrdinalIgnoreCase)))
                {
                    dir.MoveTo(Path.Combine(to, dir.Name));
                }
            }
        }

        /// <summary>
        /// Copies recursively: the files at this level first, then each subfolder into a same-named
        /// subfolder of to.
        /// </summary>
        private void Copy(string from, string to)
        {
            var files = Directory.GetFiles(from).ToList();
            Copy(files, to);
            foreach (var directory in Directory.GetDirectories(from))
            {
                Copy(directory, Path.Combine(to, new DirectoryInfo(directory).Name));
            }
        }

        /// <summary>
        /// Creates to if it is missing and overwrites existing files. Only the package's top-level
        /// launcher path matches the skip test, so nested files with that name are still copied.
        /// </summary>
        private void Copy(IEnumerable<string> files, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in files)
            {
                // Do not copy the original launcher file from the package!
                if (file.Equals(_downloadedLauncherPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var destination = Path.Combine(to, new FileInfo(file).Name);
                File.Copy(file, destination, true);
            }
        }
    }
}
