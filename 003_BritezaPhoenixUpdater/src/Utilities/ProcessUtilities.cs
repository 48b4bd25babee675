/*
 * Runs an MSI package silently through msiexec and reports its exit code, optionally writing a
 * verbose install log.
 */
using Briteza.Common.Logging;
using System;
using System.Diagnostics;
using System.IO;

namespace Briteza.Phoenix.Updater.Utilities
{
    public static class ProcessUtilities
    {
        private const string ClassId = nameof(ProcessUtilities);

        /// <summary>
        /// Only a missing installer throws; start failures and timeouts return -1. Without waiting,
        /// 0 is returned both for success and for an installer that is still running.
        /// </summary>
        public static int RunMsiInstallation(ILog log, string installerPath, string logPath = null, bool waitForExit = true)
        {
            if (!File.Exists(installerPath))
                throw new FileNotFoundException("Could not find installer path.", installerPath);

            using (var msiexec = new Process())
            {
                msiexec.StartInfo = new ProcessStartInfo
                {
                    FileName = "msiexec",
                    Arguments = $"/qn /i \"{installerPath}\"",
                    UseShellExecute = true,
                    CreateNoWindow = true
                };

                if (!string.IsNullOrWhiteSpace(logPath))
                    msiexec.StartInfo.Arguments += $" /l*v \"{logPath}\"";

                log?.InfoCallerData(ClassId, $"Running [{msiexec.StartInfo.FileName}] with arguments [{msiexec.StartInfo.Arguments}].");

                try
                {
                    msiexec.Start();

                    if (!waitForExit)
                        return msiexec.HasExited ? msiexec.ExitCode : 0;

                    // Ten minutes, 600,000 ms. The timeout exception is caught below and turned
                    // into -1, and the msiexec process is left running.
                    if (!msiexec.WaitForExit((int)TimeSpan.FromMinutes(10).TotalMilliseconds))
                        throw new TimeoutException("Installation timed out.");

                    return msiexec.ExitCode;
                }
                catch (Exception ex)
                {
                    log?.ErrorCallerData(ClassId, $"Running [{msiexec.StartInfo.FileName}] failed!", ex);
                    return -1;
                }
            }
        }
    }
}
