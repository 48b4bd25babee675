/*
 * Starts an executable described by an ExecutableFile, with no window, no error dialog and the
 * "runas" verb, and turns the outcome into an int. When WaitForExit is false it returns 0 as soon
 * as the process starts. Otherwise it waits up to WaitForExitTimeout milliseconds and returns the
 * process exit code, or -203 if the wait runs out. Any exception while starting or waiting is
 * logged and becomes -1. The Process object is disposed on every path.
 */
using Briteza.Bundle.Models.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace Briteza.Bundle.Models.Installation.Steps.FileExecution
{
    internal class ExeRunner : IFileRunner
    {
        private readonly ILogger _logger;

        internal ExeRunner(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public int Run(ExecutableFile executableFile)
        {
            // An empty FilePath is rejected here too, and it also reports as
            // ArgumentNullException. This check sits outside the try, so it throws to the caller
            // instead of becoming -1.
            if (executableFile == null || string.IsNullOrEmpty(executableFile.FilePath))
            {
                throw new ArgumentNullException(nameof(executableFile));
            }

            var process = new Process();
            try
            {
                process.StartInfo.FileName = executableFile.FilePath;
                process.StartInfo.Arguments = executableFile.Arguments;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.Verb = "runas";

                _logger.Information("Running exe: [File = " + executableFile.FilePath + ", Arguments = " + executableFile.Arguments + "]");
                process.Start();
                if (executableFile.WaitForExit)
                {
                    _logger.Information(string.Format("Waiting for exe to exit. [WaitForExitTimeout = {0} milliseconds]", executableFile.WaitForExitTimeout));
                    var watch = new Stopwatch();
                    watch.Start();
                    // WaitForExit(int) returns false when the timeout passes first. Example: with
                    // the default 10000 and an exe that runs for 15 s, this is false and the
                    // method returns -203.
                    var isExited = process.WaitForExit(executableFile.WaitForExitTimeout);
                    watch.Stop();
                    if (isExited)
                    {
                        _logger.Information(string.Format("Exe has exited, ran for: {0} milliseconds.", watch.ElapsedMilliseconds));
                        return process.ExitCode;
                    }
                    else
                    {
                        _logger.Error(string.Format("Exe did not exit within the timeout. [Timeout = {0} milliseconds]", executableFile.WaitForExitTimeout));
                        return -203;
                    }
                }
                // Here 0 only means the process was started. The exe's own result is never read.
                return 0;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to run executable!", e);
                return -1;
            }
            finally
            {
                // Disposing only releases the Process handle. It runs after the return value has
                // been chosen.
                process.Dispose();
            }
        }
    }
}
