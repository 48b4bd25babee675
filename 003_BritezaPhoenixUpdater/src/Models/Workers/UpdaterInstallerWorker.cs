/*
 * Updates the updater itself through an MSI installer. CheckIfUpdateIsAvailable stores the
 * server's updater version in _serverVersion and deletes any staged installer when no update
 * applies. DownloadAndPrepareFiles uses the stored URL and checksum, so it must follow a
 * successful check. Update runs the staged MSI and ends the current process when the installer
 * exits with 0. CheckIfUpdateIsDownloadedAndPending only tests whether the staged MSI exists, so
 * it depends on Cleanup removing stale files.
 */
using System;
using System.IO;
using System.Linq;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Models.Client;
using Briteza.Phoenix.Updater.Models.Dto;
using Briteza.Phoenix.Updater.Models.Helpers;
using Briteza.Phoenix.Updater.Utilities;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Workers
{
   internal class UpdaterInstallerWorker : IDownloadWorker, IUpdateWorker
   {
      private const string ClassId = nameof(UpdaterInstallerWorker);
      private const string DownloadFileName = "UpdaterInstaller.msi";

      /// <summary>
      /// Single staged MSI path shared by download, validation, installation and cleanup.
      /// </summary>
      private readonly string _downloadedFile = Path.Combine(Paths.DownloadInstallerFolderPath, DownloadFileName);
      private readonly ILog _log;
      private readonly IServiceClient _client;
      private readonly IVersionReaderHelper _versionReader;
      private ServerVersionResponse _serverVersion;

      public UpdaterInstallerWorker(ILog log, IServiceClient client)
      {
         _log = log;
         _client = client;
         _versionReader = new VersionReaderHelper(_log);
      }

      public bool CheckIfUpdateIsAvailable()
      {
         _serverVersion = GetServerVersion();

         var result = CheckServerVersion() && CheckIfInstalledVersionIsDifferent();

         if (!result)
         {
            // Removes a leftover installer so that CheckIfUpdateIsDownloadedAndPending does not
            // report a stale one as pending.
            Cleanup();
         }

         return result;
      }

      public bool CheckIfUpdateIsDownloadedAndPending()
      {
         return File.Exists(_downloadedFile);
      }

      public bool DownloadAndPrepareFiles()
      {
         // _serverVersion must already be set by CheckIfUpdateIsAvailable; this method does not
         // fetch it.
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
            // The result is whatever DeleteFile reports; an exception gives false.
            return _downloadedFile.DeleteFile();
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(ClassId, "Exception during cleanup!", ex, method: nameof(Cleanup));

            return false;
         }
      }

      private bool CheckServerVersion()
      {
         if (_serverVersion == null || _serverVersion.Version.IsWhitespace())
         {
            _log.WarnCallerData(ClassId, "Invalid version!", method: nameof(CheckServerVersion));
            return false;
         }

         return true;
      }

      private bool CheckIfInstalledVersionIsDifferent()
      {
         var installedVersion = GetInstalledVersion();

         // With IgnoreLocalBuild set, an installed version flagged by IsLocalBuildVersion is never
         // replaced.
         if (AppSettings.IgnoreLocalBuild && installedVersion.IsLocalBuildVersion())
         {
            _log.DebugCallerData(ClassId, "Skip: Installed version is local build version.", method: nameof(CheckIfInstalledVersionIsDifferent));
            return false;
         }

         // Proceeds only when the server version is strictly newer in semantic version order.
         // Example: installed 1.4.0 skips server 1.4.0 and 1.3.9 but accepts 1.5.0.
         if (_serverVersion.Version.ToSemanticVersion() <= installedVersion.ToSemanticVersion())
         {
            _log.DebugCallerData(ClassId, "Skip: Server version is equal or lower.", method: nameof(CheckIfInstalledVersionIsDifferent));
            return false;
         }

         return true;
      }

      private bool CheckDownloadedVersion()
      {
         var downloadedVersion = GetDownloadedVersion();

         if (_serverVersion.Version.ToVersion() != downloadedVersion)
         {
            _log.DebugCallerData(ClassId, "Downloaded version are different!", method: nameof(CheckDownloadedVersion));
            Cleanup();
            return false;
         }

         return true;
      }

      private bool DownloadServerFiles()
      {
         _log.DebugCallerData(ClassId, $"ServerFilePath=[{_serverVersion.Url}]", method: nameof(DownloadServerFiles));

         try
         {
            // The installer folder must exist before the client writes the MSI into it.
            if (!Paths.DownloadInstallerFolderPath.CreateDirectory())
            {
               _log.WarnCallerData(ClassId, "Exception during creating folder!", method: nameof(DownloadServerFiles));
               return false;
            }

            _client.DownloadFile(_serverVersion.Url, _downloadedFile);

            _log.DebugCallerData(ClassId, $"Downloaded file=[{_downloadedFile}]", method: nameof(DownloadServerFiles));
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(ClassId, "Exception during downloading files!", ex, method: nameof(DownloadServerFiles));
            return false;
         }

         return true;
      }

      private bool ValidateDownloadedServerFiles()
      {
         if (!File.Exists(_downloadedFile))
         {
            _log.WarnCallerData(ClassId, "File doesn't exist!", method: nameof(ValidateDownloadedServerFiles));
            return false;
         }

         if (string.IsNullOrWhiteSpace(_serverVersion.Checksum))
         {
            _log.WarnCallerData(ClassId, "No checksum from server, ignoring validation.", method: nameof(ValidateDownloadedServerFiles));
            return true;
         }

         // A failed checksum deletes the MSI, so it is not later found and installed as a pending
         // update.
         if (!_downloadedFile.HasMatchingChecksum(_serverVersion.Checksum))
         {
            _log.WarnCallerData(ClassId, "Checksum validation failed, cleanup.", method: nameof(ValidateDownloadedServerFiles));

            Cleanup();

            return false;
         }

         return true;
      }

      private bool UpdateInstalledVersion()
      {
         if (!File.Exists(_downloadedFile))
         {
            _log.WarnCallerData(ClassId, "File doesn't exist!", method: nameof(UpdateInstalledVersion));
            return false;
         }

         try
         {
            var msiLogPath = Path.Combine(Paths.LogsPath, "ComputerControl.Updater.Msi.log");
            var installExitCode = ProcessUtilities.RunMsiInstallation(_log, _downloadedFile, msiLogPath, true);

            // Only exit code 0 counts as success; any other code leaves this process running and
            // returns false.
            if (installExitCode != 0)
            {
               _log.WarnCallerData(ClassId, $"Installer exited with error [{installExitCode}]", method: nameof(UpdateInstalledVersion));
               return false;
            }

            // Terminates this process after a successful install, so the return true below is
            // never reached on that path.
            Environment.Exit(0);
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(ClassId, "Exception during update!", ex, method: nameof(UpdateInstalledVersion));
            return false;
         }

         return true;
      }

      private ServerVersionResponse GetServerVersion()
      {
         return _client.GetCurrentUpdater();
      }

      private Version GetDownloadedVersion()
      {
         var path = _downloadedFile;
         // Reads the ProductVersion property from the staged MSI.
         var version = _versionReader.ReadVersionFromInstaller(path);

         _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{version}]", method: nameof(GetDownloadedVersion));

         return version;
      }

      private Version GetInstalledVersion()
      {
         var path = Paths.UpdaterPath;
         // The installed version is the assembly version of the updater executable; a missing file
         // gives 0.0.
         var version = _versionReader.ReadVersionFromAssembly(path);

         _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{version}]", method: nameof(GetInstalledVersion));

         return version;
      }
   }
}
