/*
 * Confirms that a staged update package for the main application matches the server version and is
 * already fully present in the application folder. CheckValidationPrerequisite must run first. It
 * stores the server version in _serverVersion and requires the staged assembly's version to equal
 * it. Validate then matches the staged files against the installed ones by file name and byte
 * content. It returns false at the first missing or differing file.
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
   internal class MainApplicationValidationWorker : IValidationWorker
   {
      private const string ClassId = nameof(MainApplicationValidationWorker);

      private readonly ILog _log;
      private readonly IServiceClient _client;
      private readonly IVersionReaderHelper _versionReader;
      /// <summary>
      /// Set only by CheckValidationPrerequisite and read by CheckDownloadedVersion.
      /// </summary>
      private ServerVersionResponse _serverVersion;

      public MainApplicationValidationWorker(ILog log, IServiceClient client)
      {
         _log = log;
         _client = client;
         _versionReader = new VersionReaderHelper(_log);
      }

      public bool CheckValidationPrerequisite()
      {
         _serverVersion = GetServerVersion();

         // The folder check comes first, so the version is read only when the staging folder
         // exists.
         return Directory.Exists(Paths.DownloadUpdatePackageFolderPath)
            && CheckDownloadedVersion();
      }

      public bool Validate()
      {
         return ValidateApplicationFiles();
      }

      private bool ValidateApplicationFiles()
      {
         // Both maps are keyed by bare file name and cover only the files directly inside each
         // folder, not those in subfolders.
         var packageFiles  = GetFileList(Paths.DownloadUpdatePackageFolderPath);
         var contentFiles = GetFileList(Paths.ApplicationFolderPath);

         if (packageFiles == null || !packageFiles.Any())
         {
            _log.WarnCallerData(ClassId, "Update package files are missing.", method: nameof(ValidateApplicationFiles));
            return false;
         }

         if (contentFiles == null || !contentFiles.Any())
         {
            _log.WarnCallerData(ClassId, "Application files are missing.", method: nameof(ValidateApplicationFiles));
            return false;
         }

         // Package names absent from the application folder; extra application files are ignored.
         // Example: package {a.dll, b.dll} and application {a.dll, c.dll} leave {b.dll}.
         var result = packageFiles.Keys.Except(contentFiles.Keys);

         if (result.Any())
         {
            _log.WarnCallerData(ClassId, $"Some application files are missing. Missing={result.ToJson()}", method: nameof(ValidateApplicationFiles));
            return false;
         }

         // Reached only when every package key is also an application key, which CompareAllFiles
         // relies on for its files2[key] lookup.
         if (!CompareAllFiles(packageFiles, contentFiles))
         {
            _log.WarnCallerData(ClassId, "Some application files are different.", method: nameof(ValidateApplicationFiles));
            return false;
         }

         _log.DebugCallerData(ClassId, "Skip: Application files are complete.", method: nameof(ValidateApplicationFiles));

         return true;
      }

      private bool CompareAllFiles(Dictionary<string, string> files1, Dictionary<string, string> files2)
      {
         foreach (var key in files1.Keys)
         {
            var file1 = files1[key];
            var file2 = files2[key];

            // A file can disappear between listing and comparing, so existence is checked again
            // for each pair.
            var exists1 = File.Exists(file1);
            var exists2 = File.Exists(file2);

            if (!exists1 || !exists2)
            {
               _log.WarnCallerData(ClassId, "Some files are unavailable.", method: nameof(CompareAllFiles));
               return false;
            }

            if (!AreFileContentsEqual(file1, file2))
            {
               _log.WarnCallerData(ClassId, "Some files are different.", method: nameof(CompareAllFiles));
               return false;
            }
         }

         return true;
      }

      private bool CheckDownloadedVersion()
      {
         // The staged main assembly, found under the application's file name inside the package
         // folder.
         var path = Path.Combine(Paths.DownloadUpdatePackageFolderPath, Paths.ApplicationName);

         if (!File.Exists(path))
         {
            _log.DebugCallerData(ClassId, "Downloaded assembly doesn't exist!", method: nameof(CheckDownloadedVersion));
            return false;
         }

         var downloadedVersion = GetDownloadedVersion();

         // Exact equality, so a staged build that is either older or newer than the server's
         // fails.
         if (_serverVersion.Version.ToVersion() != downloadedVersion)
         {
            _log.DebugCallerData(ClassId, "Downloaded version are different!", method: nameof(CheckDownloadedVersion));
            return false;
         }

         return true;
      }

      private ServerVersionResponse GetServerVersion()
      {
         return _client.GetCurrentVersion();
      }

      private Version GetDownloadedVersion()
      {
         var path = Path.Combine(Paths.DownloadUpdatePackageFolderPath, Paths.ApplicationName);
         var version = _versionReader.ReadVersionFromAssembly(path);

         _log.DebugCallerData(ClassId, $"Path=[{path}]. Version=[{version}]", method: nameof(GetDownloadedVersion));

         return version;
      }

      private Dictionary<string, string> GetFileList(string path)
      {
         // Null means the folder is missing; the caller treats that the same as an empty folder.
         return !Directory.Exists(path)
            ? null
            : Directory.EnumerateFiles(path).ToDictionary(x => new FileInfo(x).Name, x => x);
      }

      private bool AreFileContentsEqual(string filename1, string filename2)
      {
         var file1 = new FileInfo(filename1);
         var file2 = new FileInfo(filename2);

         // Lengths are compared first, so files of different sizes fail without being read, and
         // two empty files count as equal without a read. Example: 10 vs 12 bytes returns false at
         // once; two 10-byte files are read fully and compared byte by byte.
         return
            (file1.Length == file2.Length) &&
            (file1.Length == 0 ||
            File.ReadAllBytes(file1.FullName).SequenceEqual(File.ReadAllBytes(file2.FullName)));
      }
   }
}
