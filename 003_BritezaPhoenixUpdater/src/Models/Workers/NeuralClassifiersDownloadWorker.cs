/*
 * Keeps the neural classifier files in the content folder in step with the server.
 * CheckIfUpdateIsAvailable compares the server version with the version.json of the installed
 * classifiers. DownloadAndPrepareFiles fetches the server version again. It reuses an already
 * extracted staging folder whose version.json matches. Otherwise it downloads the zip, checks its
 * checksum, extracts it into the staging folder and copies that over the installed files. Each
 * step logs and returns false instead of throwing, and the && chains stop at the first failure.
 */
using System;
using System.IO;
using System.IO.Compression;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Models.Client;
using Briteza.Phoenix.Updater.Models.Helpers;
using Briteza.Phoenix.Updater.Utilities;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Workers
{
   internal class NeuralClassifiersDownloadWorker : IDownloadWorker
   {
      private const string ClassId = nameof(NeuralClassifiersDownloadWorker);
      private const string CnnFilesPath = "Neural Classifiers";
      private const string DownloadFileName = "NeuralClassifiers.zip";
      private const string VersionFileName = "version.json";

      /// <summary>
      /// Zip download target inside the download content folder; Cleanup deletes this file.
      /// </summary>
      private readonly string _downloadedFile = Path.Combine(Paths.DownloadContentFolderPath, DownloadFileName);
      private readonly ILog _log;
      private readonly IServiceClient _client;
      private readonly IVersionReaderHelper _versionReader;
      private ServerVersionResponse _serverVersion;

      public NeuralClassifiersDownloadWorker(ILog log, IServiceClient client)
      {
         _log = log;
         _client = client;
         _versionReader = new VersionReaderHelper(_log);
      }

      public bool CheckIfUpdateIsAvailable()
      {
         _serverVersion = GetServerVersion();

         // The server version is checked first, so a missing or blank version never reaches
         // ToVersion.
         return CheckServerVersion() && CheckIfInstalledVersionIsDifferent();
      }

      public bool DownloadAndPrepareFiles()
      {
         _serverVersion = GetServerVersion();

         if (!CheckServerVersion())
         {
            return false;
         }

         // A staging folder from an earlier run already holds this version, so the download is
         // skipped and only the copy runs.
         if (CheckDownloadedVersion())
         {
            _log.DebugCallerData(ClassId, "Update files are already downloaded and ready.", method: nameof(DownloadAndPrepareFiles));
            return CopyFiles();
         }

         return DownloadServerFiles()
            && ValidateDownloadedServerFiles()
            && UnzipServerFiles()
            && CopyFiles();
      }

      public bool Cleanup()
      {
         try
         {
            // Only the zip is removed; the extracted staging folder is left for CopyFiles. Returns
            // true whatever DeleteFile reports, and false only if it throws.
            _downloadedFile.DeleteFile();

            return true;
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

         // Any difference counts, so a server version lower than the installed one also triggers
         // an update. Example: installed 2.0 and server 1.9 returns true.
         if (_serverVersion.Version.ToVersion() == installedVersion)
         {
            _log.DebugCallerData(ClassId, "Skip: Versions are same.", method: nameof(CheckIfInstalledVersionIsDifferent));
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
            // Removes the zip so a fresh download starts clean; the stale staging folder is
            // replaced later by UnzipServerFiles.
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
            // The target folder must exist before the client writes the zip into it.
            if (!Paths.DownloadContentFolderPath.CreateDirectory())
            {
               _log.WarnCallerData(ClassId, "Exception during downloading files!", method: nameof(DownloadServerFiles));
               return false;
            }

            _client.DownloadFile(_serverVersion.Url, _downloadedFile);

            _log.DebugCallerData(ClassId, $"Downloaded file=[{_downloadedFile}]", method: nameof(DownloadServerFiles));

            return true;
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(ClassId, "Exception during downloading files!", ex, method: nameof(DownloadServerFiles));
            return false;
         }
      }

      private bool ValidateDownloadedServerFiles()
      {
         if (!File.Exists(_downloadedFile))
         {
            _log.WarnCallerData(ClassId, "File doesn't exist!", method: nameof(ValidateDownloadedServerFiles));
            return false;
         }

         // Without a server checksum the downloaded file is accepted as it is.
         if (string.IsNullOrWhiteSpace(_serverVersion.Checksum))
         {
            _log.WarnCallerData(ClassId, "No checksum from server, ignoring validation.", method: nameof(ValidateDownloadedServerFiles));
            return true;
         }

         if (!_downloadedFile.HasMatchingChecksum(_serverVersion.Checksum))
         {
            _log.WarnCallerData(ClassId, "Checksum validation failed, cleanup.", method: nameof(ValidateDownloadedServerFiles));

            Cleanup();

            return false;
         }

         return true;
      }

      private ServerVersionResponse GetServerVersion()
      {
         return _client.GetNeuralClassifiers();
      }

      private Version GetDownloadedVersion()
      {
         // version.json inside the extracted staging folder, not the one in the installed content
         // folder.
         var path = Path.Combine(Paths.DownloadContentFolderPath, CnnFilesPath, VersionFileName);
         var version = _versionReader.ReadVersionFromVersionFile(path);

         _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{version}]", method: nameof(GetDownloadedVersion));

         return version;
      }

      private Version GetInstalledVersion()
      {
         var path = Path.Combine(Paths.ContentNeuralClassifiersFolderPath, VersionFileName);
         var version = _versionReader.ReadVersionFromVersionFile(path);

         _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{version}]", method: nameof(GetInstalledVersion));

         return version;
      }

      private bool UnzipServerFiles()
      {
         try
         {
            var target = Path.Combine(Paths.DownloadContentFolderPath, CnnFilesPath);

            // The old extraction is removed first, because ExtractToDirectory throws when a target
            // file already exists.
            target.DeleteDirectory();

            ZipFile.ExtractToDirectory(_downloadedFile, target);

            // Once the zip is extracted it is deleted; the staging folder now carries the version
            // that CheckDownloadedVersion reads.
            File.Delete(_downloadedFile);
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(ClassId, "Exception during unzipping files!", ex, method: nameof(UnzipServerFiles));
            return false;
         }

         return true;
      }

      private bool CopyFiles()
      {
         try
         {
            var source = Path.Combine(Paths.DownloadContentFolderPath, CnnFilesPath);

            // The staging folder is deleted only after the copy succeeds; if copying throws, the
            // folder stays, and a later run with a matching version.json goes straight to
            // CopyFiles.
            source.CopyFolder(Paths.ContentNeuralClassifiersFolderPath);

            source.DeleteDirectory();
         }
         catch (Exception ex)
         {
            _log.WarnCallerData(ClassId, "Exception during updating files!", ex, method: nameof(CopyFiles));
            return false;
         }

         return true;
      }
   }
}
