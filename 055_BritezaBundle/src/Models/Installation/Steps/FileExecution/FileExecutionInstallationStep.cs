/*
 * Runs installer files from the bundle resources folder, dispatching each by its lower-cased
 * extension to an MSI or EXE runner that returns an exit code. Start first resolves the file list
 * through FindFiles, either every supported file in the folder's top level or the configured
 * entries with their search patterns expanded, then executes them in order, raising a progress
 * event per file and one final completed or failed event. Each entry's AbortOnFailure flag decides
 * whether a bad exit code, a thrown exception or a missing file stops the step or is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;

namespace Briteza.Bundle.Models.Installation.Steps.FileExecution
{
    public class FileExecutionInstallationStep : InstallationStepBase
    {
        /// <summary>
        /// When true, an empty file list makes Start fail; when false, the step completes without
        /// running anything.
        /// </summary>
        private readonly bool _failIfNoFilesFound;
        /// <summary>
        /// Configured entries; null or empty switches FindFiles to scanning the resources folder
        /// for any supported file.
        /// </summary>
        private readonly ExecutableFile[] _filesToRun;
        /// <summary>
        /// Keys are lower-case extensions with the dot, matching the ToLowerInvariant form that
        /// Start and FindFiles look up.
        /// </summary>
        private readonly IDictionary<string, IFileRunner> _fileRunners;
        /// <summary>
        /// Exit codes treated as success for entries whose AbortOnFailure is set; callers may
        /// replace it, and it defaults to 0 alone.
        /// </summary>
        public IEnumerable<int> SuccessExitCodes { get; set; } = new[] { 0 };

        public FileExecutionInstallationStep(ILogger logger, InstallationPhase phase = InstallationPhase.Installing,
                                             bool failIfNoFilesFound = true, params ExecutableFile[] filesToRun) : base(logger, phase)
        {
            _failIfNoFilesFound = failIfNoFilesFound;
            _filesToRun = filesToRun;
            _fileRunners = new Dictionary<string, IFileRunner>
                           {
                               {".msi", new MsiRunner(logger)},
                               {".exe", new ExeRunner(logger)}
                           };
        }

        public override void Start()
        {
            Logger.Information("Starting.");

            IEnumerable<ExecutableFile> filesToExecute;

            // A missing file or folder for an entry that must not fail surfaces here as an
            // exception from FindFiles and fails the whole step before anything runs.
            try
            {
                filesToExecute = FindFiles();
            }
            catch (Exception e)
            {
                Logger.Error("Failed to find files!", e);

                RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.FileExecutionUnknown, null, e));
                return;
            }

            if (filesToExecute == null || !filesToExecute.Any())
            {
                if (_failIfNoFilesFound)
                {
                    Logger.Error("No files found!");
                    RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.FileExecutionFoundNoFiles));
                    return;
                }

                Logger.Information("No files found, completing step.");
                RaiseCompleted(new InstallationStepCompletedEventArgs(this));
                return;
            }

            // In the default scan the result is a lazy query over an already listed array, so Any,
            // this join and the loop below each rebuild the entries.
            Logger.Information("Found these files:\n" + string.Join("\n", filesToExecute.Select(d => d.FilePath)));

            foreach (var executableFile in filesToExecute)
            {
                try
                {
                    Logger.Information($"Executing file: {executableFile.FilePath}");

                    int exitCode;

                    // Example: 'Setup.MSI' gives '.msi' and goes to the MSI runner; a file without
                    // an extension gives an empty string and falls to the unsupported branch.
                    var extension = Path.GetExtension(executableFile.FilePath)?.ToLowerInvariant();
                    if (!string.IsNullOrWhiteSpace(extension) && _fileRunners.ContainsKey(extension))
                    {
                        exitCode = _fileRunners[extension].Run(executableFile);
                    }
                    else
                    {
                        Logger.Warning("File format not supported!");

                        // An unsupported file is skipped, not failed, and still raises a progress
                        // event, though without a file path.
                        RaiseProgress(new InstallationStepProgressEventArgs(this));
                        continue;
                    }

                    // An entry that may fail counts as succeeded whatever its exit code, e.g. exit
                    // code 5 with AbortOnFailure false logs success and reports progress, while
                    // with AbortOnFailure true and the default SuccessExitCodes only 0 passes.
                    if (SuccessExitCodes.Contains(exitCode) || !executableFile.AbortOnFailure)
                    {
                        Logger.Information($"File executed successfully! [Exit code = {exitCode}]");

                        RaiseProgress(new InstallationStepProgressEventArgs(this, new[] {executableFile.FilePath}));
                    }
                    else
                    {
                        Logger.Error($"Either failed to run file or it returned a failure! [Exit code = {exitCode}]");

                        RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.FileExecutionFailed,
                                                                        new[] {executableFile.FilePath}));
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Runner exceptions end the step only for entries that must not fail;
                    // otherwise the loop moves on without raising progress for this file.
                    Logger.Error($"Failed to run: {executableFile.FilePath}", e);

                    if (executableFile.AbortOnFailure)
                    {
                        RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.FileExecutionFailed,
                                                                        new[] {executableFile.FilePath}));
                        return;
                    }
                }
            }

            Logger.Information("Done.");
            RaiseCompleted(new InstallationStepCompletedEventArgs(this));
        }

        public override void Rollback()
        {
            Logger.Information("Rolling back.");

            Logger.Information("Nothing to roll back.");

            Logger.Information("Done.");
        }

        private IEnumerable<ExecutableFile> FindFiles()
        {
            // Reads the same folder the resource extraction step writes into.
            var resourcesFolder = Config.Paths.BundleResourcesFolderPath;
            Logger.Information($"Looking for executable files in: {resourcesFolder}");

            //If no files defined, look in root for any supported file extensions and use them
            if (_filesToRun == null || _filesToRun.Length == 0)
            {
                Logger.Information("No explicit files defined, looking for any supported files (" +
                                   string.Join(", ", _fileRunners.Keys) + ") in: " + resourcesFolder + ". No subdirectories will be searched.");

                // Only the top level is scanned, and each matching file gets a new entry with only
                // FilePath set, in the order the file system lists them.
                return Directory.GetFiles(resourcesFolder, "*.*", SearchOption.TopDirectoryOnly)
                                .Where(file =>
                                       {
                                           var extension = Path.GetExtension(file)?.ToLowerInvariant();
                                           return !string.IsNullOrWhiteSpace(extension) && _fileRunners.ContainsKey(extension);
                                       })
                                .Select(file => new ExecutableFile { FilePath = file });
            }

            var files = new List<ExecutableFile>();

            foreach (var executableFile in _filesToRun)
            {
                // Entries that already carry a path are used as given, without a search.
                if (!string.IsNullOrWhiteSpace(executableFile.FilePath))
                {
                    Logger.Information("File with hardcoded path, skipping search. [File = " + executableFile.FilePath + "]");
                    files.Add(executableFile);
                    continue;
                }

                Logger.Information("Trying to find: " + executableFile.FileNameSearchPattern);

                // The pattern may include a subfolder: 'tools\setup*.exe' gives search folder
                // '<resources>\tools' and file pattern 'setup*.exe'.
                var searchDir = Path.GetDirectoryName(Path.Combine(resourcesFolder, executableFile.FileNameSearchPattern));
                if (Directory.Exists(searchDir))
                {
                    Logger.Information("Looking in directory: " + searchDir);

                    var foundFiles = Directory.GetFiles(searchDir, Path.GetFileName(executableFile.FileNameSearchPattern),
                                                        SearchOption.TopDirectoryOnly);

                    if (foundFiles.Length > 0)
                    {
                        foreach (var filePath in foundFiles)
                        {
                            Logger.Information("Found file: " + filePath);

                            // A pattern can match several files; each becomes a new entry created
                            // from the configured one, with FilePath set to the found path.
                            files.Add(new ExecutableFile(executableFile)
                                      {
                                          FilePath = filePath
                                      });
                        }
                    }
                    else
                    {
                        var errorMessage = "Could not find file using search pattern: " + executableFile.FileNameSearchPattern;

                        // Throwing here is caught in Start and fails the step with
                        // FileExecutionUnknown before any file runs; optional entries only log a
                        // warning and are dropped.
                        if (executableFile.AbortOnFailure)
                        {
                            Logger.Error(errorMessage);
                            throw new FileNotFoundException(errorMessage, executableFile.FileNameSearchPattern);
                        }

                        Logger.Warning(errorMessage);
                    }
                }
                else
                {
                    var errorMessage = $"Could not find directory! [Directory = {searchDir}]";

                    if (executableFile.AbortOnFailure)
                    {
                        Logger.Error(errorMessage);
                        throw new DirectoryNotFoundException(errorMessage);
                    }

                    Logger.Warning(errorMessage);
                }
            }

            Logger.Information("Done.");

            return files;
        }
    }
}
