/*
 * Installs an MSI package silently through msiexec, writing a verbose log to the bundle logs
 * folder, and turns the result into an exit code instead of throwing. Depending on the entry it
 * returns 0 right after launch, or waits up to its timeout and reports msiexec's exit code, a
 * fixed code on timeout, or -1 when launching fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Models.Configuration;

namespace Briteza.Bundle.Models.Installation.Steps.FileExecution
{
    internal class MsiRunner : IFileRunner
    {
        private readonly ILogger _logger;

        internal MsiRunner(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public int Run(ExecutableFile executableFile)
        {
            // A null entry or missing path throws rather than returning a code; the calling step
            // catches it and applies the entry's AbortOnFailure rule.
            if (executableFile == null || string.IsNullOrEmpty(executableFile.FilePath))
            {
                throw new ArgumentNullException(nameof(executableFile));
            }

            using (var process = new Process())
            {
                try
                {
                    // Example: path 'C:\r\a.msi' yields '/i "C:\r\a.msi" /quiet /qn /norestart
                    // /L*V "<logs>\a.msi.txt"' followed by the entry's extra arguments; a null
                    // Arguments only leaves a trailing space.
                    var args = string.Join(" ", $"/i \"{executableFile.FilePath}\"", "/quiet", "/qn", "/norestart",
                                           $"/L*V \"{Path.Combine(Config.Paths.BundleLogsFolderPath, Path.GetFileName(executableFile.FilePath) + ".txt")}\"",
                                           executableFile.Arguments);

                    process.StartInfo.FileName = "msiexec.exe";
                    process.StartInfo.Arguments = args;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.ErrorDialog = false;
                    process.StartInfo.Verb = "runas";

                    _logger.Information("Running msi: " +
                                        $"[Path = {executableFile.FilePath}, Arguments = {args}]");

                    process.Start();

                    if (!executableFile.WaitForExit)
                    {
                        // Without waiting, a launched msiexec counts as success no matter how the
                        // install later ends.
                        return 0;
                    }

                    _logger.Information(
                                        $"Waiting for msi to exit. [WaitForExitTimeout = {executableFile.WaitForExitTimeout} milliseconds]");

                    var watch = new Stopwatch();
                    watch.Start();

                    // Any exit within the timeout returns msiexec's own exit code, so package
                    // failures are reported here; 3010 (installed, the restart that /norestart
                    // holds back is due) counts as success.
                    var exited = process.WaitForExit(executableFile.WaitForExitTimeout);

                    watch.Stop();

                    if (exited)
                    {
                        _logger.Information($"Msi has exited, ran for: {watch.ElapsedMilliseconds} milliseconds.");
                        return process.ExitCode == 3010 ? 0 : process.ExitCode;
                    }

                    _logger.Error($"Msi did not exit within the timeout. [Timeout = {executableFile.WaitForExitTimeout} milliseconds]");
                    // -203 is not 0, so with the default SuccessExitCodes the step fails for an
                    // entry that must not fail.
                    return -203;
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to run msi!", e);

                    // Returning -1 keeps launch errors out of the calling step's catch, so its
                    // exit-code check decides instead.
                    return -1;
                }
            }
        }
    }
}
