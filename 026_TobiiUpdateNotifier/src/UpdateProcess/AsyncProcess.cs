using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Common.Utilities;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    /// <summary>
    /// Runs one install command. With waitForExit the step ends when the command exits, and a
    /// non-zero exit code is an error; Windows Installer's "reboot required" codes mean success
    /// with a restart and "cancelled by the user" aborts the install. Without waitForExit the step
    /// ends once the command has started.
    /// </summary>
    public class AsyncProcess : IAsyncProcess
    {
        private const int InstallerRebootRequired = 3010;
        private const int InstallerRebootInitiated = 1641;
        private const int InstallerUserExit = 1602;

        private readonly string _command;
        private readonly string _arguments;
        private readonly bool _waitForExit;
        private readonly StringBuilder _logMessage = new StringBuilder();

        public AsyncProcess(string command, string arguments, bool waitForExit)
        {
            _command = command;
            _arguments = arguments ?? string.Empty;
            _waitForExit = waitForExit;
        }

        public string LogMessage => _logMessage.ToString();
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public int ErrorCode { get; set; }
        public bool IsAborted { get; set; }
        public bool IsUsingWindowsInstaller { get; set; }
        public bool RequiresRestart { get; set; }

        /// <summary>
        /// With true, the command's output goes to the install log.
        /// </summary>
        public bool RedirectOutput { get; set; }

        public event EventHandler ProcessFinished;

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(o => RunProcess());
        }

        private void RunProcess()
        {
            try
            {
                LogInternal("Running: " + _command + " " + _arguments);
                var startInfo = new ProcessStartInfo(_command, _arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = RedirectOutput,
                    RedirectStandardError = RedirectOutput
                };

                using (var process = Process.Start(startInfo))
                {
                    if (_waitForExit && process != null)
                    {
                        if (RedirectOutput)
                        {
                            var error = process.StandardError.ReadToEndAsync();
                            LogInternal(process.StandardOutput.ReadToEnd());
                            LogInternal(error.Result);
                        }

                        process.WaitForExit();
                        HandleExitCode(process.ExitCode);
                    }
                }
            }
            catch (Exception e) when (e is Win32Exception || e is InvalidOperationException)
            {
                HasError = true;
                ErrorMessage = e.Message;
                LogInternal("Could not run " + _command + ": " + e.Message);
            }
            finally
            {
                EventHelper.Fire(ProcessFinished, this, EventArgs.Empty);
            }
        }

        private void HandleExitCode(int exitCode)
        {
            ErrorCode = exitCode;
            LogInternal(_command + " exited with code " + exitCode);
            if (IsUsingWindowsInstaller && (exitCode == InstallerRebootRequired || exitCode == InstallerRebootInitiated))
            {
                RequiresRestart = true;
            }
            else if (IsUsingWindowsInstaller && exitCode == InstallerUserExit)
            {
                IsAborted = true;
            }
            else if (exitCode != 0)
            {
                HasError = true;
                ErrorMessage = _command + " exited with code " + exitCode;
            }
        }

        private void LogInternal(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                Log.Info(message);
                _logMessage.AppendLine(message);
            }
        }
    }
}
