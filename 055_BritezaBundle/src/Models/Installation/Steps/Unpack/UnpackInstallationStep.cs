/*
 * Finds zip packages that match a search pattern under the bundle resources folder and extracts
 * each one into a single destination folder. It can optionally drop every entry's top-level
 * directory. Start saves the matched package paths in _packages. Rollback reopens those same
 * archives, recomputes each entry's target path and deletes it, so it relies on Start having found
 * packages and on the archives still being there. An entry whose resolved path falls outside the
 * destination aborts that package with an IOException. If one package fails, the step fails, and
 * packages already extracted stay in place until rollback.
 */
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;
using Briteza.Bundle.Models.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Documents;
using Briteza.Bundle.Utils.Extensions;

namespace Briteza.Bundle.Models.Installation.Steps.Unpack
{
    public class UnpackInstallationStep : InstallationStepBase
    {
        private readonly string _destination;
        private readonly bool _skipRootDirectories;
        private readonly string _packageNameSearchPattern;
        /// <summary>
        /// Stays null until Start finds a matching package. Rollback treats null or empty as
        /// nothing to undo.
        /// </summary>
        private string[] _packages;


        public UnpackInstallationStep(ILogger logger, InstallationPhase phase, string packageNameSearchPattern, string destination, bool skipRootDirectories) : base(logger, phase)
        {
            _packageNameSearchPattern = packageNameSearchPattern;
            _destination = destination;
            _skipRootDirectories = skipRootDirectories;
        }

        public override void Start()
        {
            Logger.Information("Starting.");

            Logger.Information("Trying to find: " + _packageNameSearchPattern);
            var unpackPath = Path.GetDirectoryName(Path.Combine(Config.Paths.BundleResourcesFolderPath, _packageNameSearchPattern));
            if (!Directory.Exists(unpackPath))
            {
                Logger.Error("Directory not found! [Directory = " + unpackPath + ", PackageNameSearchPattern = " + _packageNameSearchPattern + "]");
                RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.UnpackPackageNotFound, new[] 
                {
                    unpackPath,
                    _packageNameSearchPattern
                }));
                return;
            }

            Logger.Information("Looking in directory: " + unpackPath);
            // Searches only the top folder, so archives in deeper folders are not found.
            _packages = Directory.GetFiles(unpackPath, Path.GetFileName(_packageNameSearchPattern), SearchOption.TopDirectoryOnly);
            if (_packages.Length == 0)
            {
                Logger.Error("No package(s) found! [Directory = " + unpackPath + ", PackageNameSearchPattern = " + _packageNameSearchPattern + "]");
                RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.UnpackPackageNotFound, new[]
                {
                    unpackPath,
                    _packageNameSearchPattern
                }));
                return;
            }
            Logger.Information("Found package(s):\n" + String.Join("\n", _packages));

            // Every package goes into the same destination. Because ExtractToFile overwrites, an
            // entry from a later package replaces an earlier file with the same name.
            foreach (var package in _packages)
            {
                try
                {
                    Logger.Information("Creating directory: " + _destination);
                    _destination.CreateDirectory();

                    Logger.Information("Unpacking: " + package + " to " + _destination);
                    var unpackedFiles = UnpackFiles(package, _destination);
                    Logger.Information("Successfully unpacked:\n" + String.Join("\n", unpackedFiles));
                }
                catch (Exception e)
                {
                    Logger.Error("Failed to unpack content! [From = " + package + ", To = " + _destination + "]", e);
                    // Returns on the first failing package. The remaining packages are not tried,
                    // but _packages still lists them all for rollback.
                    RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.UnpackUnknown, new[] { package }, e));
                    return;
                }
            }

            Logger.Information("Done.");
            RaiseCompleted(new InstallationStepCompletedEventArgs(this));
        }

        public override void Rollback()
        {
            Logger.Information("Rolling back.");

            // If Start failed partway, this list also holds packages that were never extracted.
            // Their entries then just produce "could not delete" warnings.
            if (_packages != null && _packages.Length > 0)
            {
                try
                {
                    // An exception here, such as an archive that can no longer be opened, stops
                    // the deletion of any remaining packages.
                    DeleteUnpackedContent(_packages, _destination);
                }
                catch (Exception e)
                {
                    Logger.Error("Failed to rollback, could not delete unpacked content from: " + _destination, e);
                }
            }
            else
            {
                Logger.Information("No package(s) found, nothing to roll back.");
            }
            
            Logger.Information("Done.");
        }

        private IEnumerable<string> UnpackFiles(string archivePath, string destination)
        {
            Logger.Information("Unpacking files to: " + destination);
            var unpackedPaths = new List<string>();

            try
            {
                // Only reads the archive. It is disposed before the list is returned or an
                // exception is rethrown.
                using (var archive = ZipFile.OpenRead(archivePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var entryFullName = GetUnpackedName(entry);

                        // Entries that end up empty are skipped. With root skipping on, that
                        // includes the root folder entry itself, such as "app/".
                        if (!string.IsNullOrWhiteSpace(entryFullName))
                        {
                            // GetFullPath resolves "..". Example: destination C:\Dest with entry
                            // "../x.txt" resolves to C:\x.txt, which does not start with C:\Dest,
                            // so it throws.
                            var path = Path.GetFullPath(Path.Combine(destination, entryFullName));
                            if (!path.StartsWith(destination, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException("The file " + entry.FullName + " is trying to escape the destination!");
                            }

                            // Progress is reported before the entry is written, one event per
                            // entry.
                            RaiseProgress(new InstallationStepProgressEventArgs(this, new[] { path }));

                            // A zip directory entry ends with '/', so its Name is empty.
                            if (String.IsNullOrWhiteSpace(entry.Name))
                            {
                                Logger.Information("Extracting directory: " + path);
                                path.CreateDirectory();
                            }
                            else
                            {
                                // Archives can list files without separate directory entries, so
                                // the parent folder is created first.
                                Path.GetDirectoryName(path).CreateDirectory();
                                Logger.Information("Extracting file: " + path);
                                entry.ExtractToFile(path, true);
                            }
                            unpackedPaths.Add(path);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to unpack all content! [From = " + archivePath + ", To = " + destination + "]", e);
                // Rethrown so that Start catches it and raises UnpackUnknown for this package.
                throw;
            }

            Logger.Information("Done.");
            return unpackedPaths;
        }

        /// <summary>
        /// The entry's path below the unpack folder: without its root directory when root
        /// directories are skipped.
        /// </summary>
        private string GetUnpackedName(ZipArchiveEntry entry)
        {
            var entryFullName = entry.FullName;
            if (_skipRootDirectories)
            {
                // Only '/' is treated as a separator. Example: "app/bin/x.dll" becomes "bin/x.dll"
                // and "readme.txt" stays as it is. "app/" splits into ["app", ""], so it becomes
                // an empty string.
                var parts = entryFullName.Split('/');
                if (parts.Length > 1)
                {
                    entryFullName = entryFullName.Substring((parts[0] + "/").Length);
                }
            }

            return entryFullName;
        }

        /// <summary>
        /// Uses GetUnpackedName again so that the paths match the ones UnpackFiles wrote, as long
        /// as _skipRootDirectories has not changed.
        /// </summary>
        private void DeleteUnpackedContent(IEnumerable<string> packagePaths, string rootDirectoryPath)
        {
            Logger.Information("Deleting unpacked content in: " + rootDirectoryPath);
            foreach (var packagePath in packagePaths)
            {
                Logger.Information("Deleting everything unpacked from: " + packagePath);
                using (var archive = ZipFile.OpenRead(packagePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var entryFullName = GetUnpackedName(entry);
                        if (string.IsNullOrWhiteSpace(entryFullName))
                        {
                            continue;
                        }

                        var path = Path.GetFullPath(Path.Combine(rootDirectoryPath, entryFullName));
                        try
                        {
                            Logger.Information("Deleting: " + path);
                            // A false result, like an exception below, is only a warning, so one
                            // stuck entry does not stop the rest from being deleted.
                            if (!path.DeleteFileOrDirectory(true))
                            {
                                Logger.Warning("Could not delete: " + path);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Warning("Could not delete: " + path, e);
                        }
                    }
                }
            }
            Logger.Information("Done.");
        }
    }
}
