/*
 * Downloads an MSI installer for the main application and runs it when the server offers a
 * strictly newer version. Every public method except Update and Cleanup first refetches the server
 * reply into _serverVersion. The private checks read that field, so CheckServerVersion must pass
 * before Version, Url or Checksum is touched. The installed version comes from a remembered
 * registry value, falling back to ARP, while the downloaded version is read from the MSI itself. A
 * version mismatch or a bad checksum deletes the downloaded MSI.
 */
using System;
using System.IO;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Models.Client;
using Briteza.Phoenix.Updater.Models.Helpers;
using Briteza.Phoenix.Updater.Utilities;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Workers
{
    internal class MainApplicationInstallerWorker : IDownloadWorker, IUpdateWorker
    {
        private const string ClassId = nameof(MainApplicationInstallerWorker);
        private const string DownloadFileName = "ComputerControlInstaller.msi";
        private const string LogFileName = "ComputerControl.Msi.log";
        private readonly ILog _log;
        private readonly IServiceClient _client;
        private readonly IVersionReaderHelper _versionReader;
        /// <summary>
        /// Reassigned by each public check before use. It is null when the client returns nothing,
        /// which CheckServerVersion rejects.
        /// </summary>
        private ServerVersionResponse _serverVersion;

        // Paths
        private readonly string _downloadedFile =
            Path.Combine(Paths.DownloadInstallerFolderPath, DownloadFileName);

        // Shadow
        private static readonly string ShadowLauncherProcess = $"{Path.GetFileNameWithoutExtension(Paths.LauncherName)}_shadow";


        public MainApplicationInstallerWorker(ILog log, IServiceClient client)
        {
            _log = log;
            _client = client;

            _versionReader = new VersionReaderHelper(_log);
        }

        public bool CheckIfUpdateIsAvailable()
        {
            _serverVersion = GetServerVersion();

            // Short-circuits, so the installed version is only read once the server version is
            // valid.
            return CheckServerVersion() && CheckIfInstalledVersionIsDifferent();
        }

        public bool CheckIfUpdateIsDownloadedAndPending()
        {
            _serverVersion = GetServerVersion();

            // All conditions must hold, evaluated in this order: registry flag, MSI on disk, valid
            // server version, MSI version equal to the server's, and the shadow launcher running.
            // CheckDownloadedVersion deletes the MSI on a mismatch, so this check can change disk
            // state.
            return RegistryKeys.IsUpdateAvailable
                   && File.Exists(_downloadedFile)
                   && CheckServerVersion()
                   && CheckDownloadedVersion()
                   && CheckIfLauncherIsRunning();
        }

        public bool DownloadAndPrepareFiles()
        {
            _serverVersion = GetServerVersion();

            if (!CheckServerVersion())
            {
                return false;
            }

            // An MSI already on disk with the server's version skips the download. A different one
            // is deleted inside CheckDownloadedVersion before downloading again.
            if (CheckDownloadedVersion())
            {
                _log.DebugCallerData(ClassId, "Update binaries are already downloaded and ready.");
                return true;
            }

            // A download failure and a checksum failure both return false. A failed checksum also
            // deletes the file.
            return DownloadServerFiles() && ValidateDownloadedServerFiles();
        }

        public bool Update()
        {
            return UpdateInstalledVersion();
        }

        public bool Cleanup()
        {
            try
            {
                _downloadedFile.DeleteFile();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from deleting are logged and reported as false, not rethrown.
                _log.WarnCallerData(ClassId, "Exception during cleanup!", ex);
                return false;
            }
        }
    

        private bool CheckServerVersion()
        {
            // Guards every later use of _serverVersion.Version, Url and Checksum in this class.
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

            // When IgnoreLocalBuild is set, a local-build installed version blocks the update
            // whatever the server offers.
            if (AppSettings.IgnoreLocalBuild && installingVersion.IsLocalBuildVersion())
            {
                _log.DebugCallerData(ClassId, "Skip: Installed version is local build version.");
                return false;
            }
            // The semantic comparison allows only upgrades, so a server version equal to or below
            // the installed one is rejected. MainApplicationUpdateWorker instead accepts any
            // different version.
            if (_serverVersion.Version.ToSemanticVersion() <= installingVersion.ToSemanticVersion())
            {
                _log.DebugCallerData(ClassId, "Skip: Server version is equal or lower.");
                return false;
            }

            return true;
        }

        private bool CheckDownloadedVersion()
        {
            var downloadedVersion = GetDownloadedVersion();

            // Uses exact equality after ToVersion, so any difference, higher or lower, discards
            // the MSI.
            if (_serverVersion.Version.ToVersion() != downloadedVersion)
            {
                _log.DebugCallerData(ClassId, "Downloaded version are different!");
                Cleanup();
                return false;
            }

            return true;
        }

        private bool CheckIfLauncherIsRunning()
        {
            // The name is the launcher file name without its extension plus "_shadow". This
            // returns true only while that process runs, and the pending check requires it to be
            // true.
            var isRunning = ShadowLauncherProcess.IsProcessRunning();
            _log.DebugCallerData(ClassId, $"Shadow launcher process running check. Process=[{ShadowLauncherProcess}]. IsRunning=[{isRunning}].");
            return isRunning;
        }

        private bool DownloadServerFiles()
        {
            _log.DebugCallerData(ClassId, $"ServerFilePath=[{_serverVersion.Url}]");

            try
            {
                // A false result from CreateDirectory aborts before any network call.
                if (!Paths.DownloadInstallerFolderPath.CreateDirectory())
                {
                    _log.WarnCallerData(ClassId, "Exception during creating folder!");
                    return false;
                }

                _client.DownloadFile(_serverVersion.Url, _downloadedFile);
                _log.DebugCallerData(ClassId, $"Downloaded file=[{_downloadedFile}]");
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, "Exception during downloading files!", ex);
                return false;
            }

            return true;
        }

        private bool ValidateDownloadedServerFiles()
        {
            if (!File.Exists(_downloadedFile))
            {
                _log.WarnCallerData(ClassId, "File doesn't exist!");
                return false;
            }

            // A blank checksum accepts the file without validation. Only a present checksum that
            // does not match deletes the file.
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

        private bool UpdateInstalledVersion()
        {
            try
            {
                _log.DebugCallerData(ClassId, $"Running installer: " + _downloadedFile);

                var exitCode = ProcessUtilities.RunMsiInstallation(_log, _downloadedFile, Path.Combine(Paths.LogsPath, LogFileName), true);

                // A nonzero exit code is only logged. The MSI is still deleted and the method
                // returns true, so false means an exception was thrown.
                if (exitCode != 0)
                {
                    _log.ErrorCallerData(ClassId, $"Update exited with code [{exitCode}].");
                }

                _log.DebugCallerData(ClassId, "Cleanup.");
                Cleanup();
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, "Exception during update!", ex);
                return false;
            }

            return true;
        }

        private ServerVersionResponse GetServerVersion()
        {
            return _client.GetCurrentInstaller();
        }

        private Version GetDownloadedVersion()
        {
            var path = _downloadedFile;
            var versionData = _versionReader.ReadVersionFromInstaller(path);
            _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{versionData}]");
            return versionData;
        }

        private Version GetInstalledVersion()
        {
            // Use the last remembered installed version (the version would be empty on a fresh install)
            var installedVersion = RegistryKeys.InstalledMsiVersion;

            // The registry value is empty on first use. The ARP version is then read once and
            // written back, so later calls use the stored value. ToString(4) stores all four
            // parts, e.g. 1.2.3.4.
            if (string.IsNullOrWhiteSpace(installedVersion))
            {
                // Remember the installed version from ARP
                _log.InfoCallerData(ClassId, "No previously set version found, using version from ARP as fallback.");

                var path = ProductType.InstalledName;

                var versionDataFromArp = _versionReader.ReadVersionFromRegistry(path);

                _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{versionDataFromArp}]");

                installedVersion = versionDataFromArp.ToString(4);
                RegistryKeys.InstalledMsiVersion = installedVersion;
            }

            return new Version(installedVersion);
        }
    }
}
