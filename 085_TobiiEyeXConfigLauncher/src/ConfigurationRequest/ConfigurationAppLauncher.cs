/*
 * Runs one configuration flow at a time by starting Tobii.Configuration.exe with the flow's
 * switch. It then polls by process name, first until such a process appears (up to 20 seconds),
 * then until none remains. The process's exit code is mapped to a ConfigurationRequestResult and
 * delivered through the task RunConfigurationFlow returns. The worker writes _result and the
 * continuation reads it; _activeProcess is touched under _lockObject. Dispose cancels the shared
 * token so both polling loops stop.
 */
namespace Tobii.EyeX.ConfigLauncher.ConfigurationRequest
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using Tobii.Configuration.Contract;

    using Experience.Logging.Abstractions;

    using Tobii.Tech.NETCommon.ClrExtensions;
    using Tobii.Tech.NETCommon.Registry;

    using FlowType = Tobii.Configuration.Contract.FlowType;

    public class ConfigurationAppLauncher : IConfigurationAppLauncher
    {
        /// <summary>
        /// The started process, or null when none is active; cleared by HandleProcessExited or
        /// Dispose.
        /// </summary>
        private Process _activeProcess;
        private readonly object _lockObject = new object();
        private const string ConfigurationProcessName = "Tobii.Configuration";

        /// <summary>
        /// Outcome of the current run, set on launch failure or from the exit code, and read by the
        /// continuation.
        /// </summary>
        ConfigurationRequestResult _result;
        bool _isConfiguring;
        Task _startConfigurationFlowAndWaitForExitTask;
        /// <summary>
        /// CancellationTokenSource used when stopping current process
        /// </summary>
        readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public Task<ConfigurationRequestResult> RunConfigurationFlow(FlowType flowType)
        {
            // The flag is checked and set under the lock, so only one call can start a flow.
            lock (_lockObject)
            {
                if (_isConfiguring)
                {
                    return Task.FromResult(ConfigurationRequestResult.AlreadyRunning);
                }

                _isConfiguring = true;
            }
            this.LogInfo($"Handle launch configuration flow {flowType} in configuration launcher");
            this.LogDebug($"Handle launch configuration flow {flowType} in configuration launcher in {Assembly.GetExecutingAssembly().Location}");
            var tcs = new TaskCompletionSource<ConfigurationRequestResult>();
            // Reset for each run so an earlier failure does not carry over; Success also stands
            // when the exit code cannot be read.
            _result = ConfigurationRequestResult.Success;
            _startConfigurationFlowAndWaitForExitTask = Task.Run(() =>
            {
                if (!TryLaunchConfigurationProcess(flowType, _cancellationTokenSource.Token))
                {
                    _result = ConfigurationRequestResult.LaunchError;
                    this.LogInfo("Failed to launch config");

                    return;
                }

                if (!TryWaitForProcessToLaunch(_cancellationTokenSource.Token))
                {
                    this.LogInfo("Failed to launch config");
                    // On the 20-second timeout, HandleProcessExited may already have stored a
                    // result from the exit code, for example exit code 1 gives ArgumentError,
                    // which is kept. Only an untouched Success, as after cancellation, becomes
                    // LaunchError.
                    if (_result == ConfigurationRequestResult.Success)
                    {
                        _result = ConfigurationRequestResult.LaunchError;
                    }
                    return;
                }

                this.LogInfo("Configuration flow launched....wait for exit");
                // Returns on cancellation, when _activeProcess is cleared, or once no process of
                // that name remains; _result then holds what HandleProcessExited stored, or
                // Success.
                WaitForProcessToExit(_cancellationTokenSource.Token);

            }).ContinueWith((t) =>
            {
                // Cleared before completing the task, so code reacting to the result can start
                // another flow instead of getting AlreadyRunning.
                _isConfiguring = false;
                if (t.IsFaulted)
                {
                    this.LogInfo("Configuration flow failed", t.Exception);
                    // An exception in the worker, such as one from the path lookup, ends as
                    // LaunchError rather than a faulted task.
                    tcs.TrySetResult(ConfigurationRequestResult.LaunchError);
                    return;
                }
                tcs.TrySetResult(_result);
            });

            return tcs.Task;
        }

        public void Dispose()
        {
            // Cancelling first makes both polling loops exit within one 100 ms sleep, and the 200
            // ms wait gives them time to do so. Disposing the Process object releases its handle
            // but does not end the process.
            _cancellationTokenSource.Cancel();
            _startConfigurationFlowAndWaitForExitTask?.Wait(200);
            lock (_lockObject)
            {
                _activeProcess?.Dispose();
                _activeProcess = null;
            }
            _cancellationTokenSource?.Dispose();
        }

        private bool TryWaitForProcessToLaunch(CancellationToken token)
        {
            var currentTime = DateTime.Now;
            do
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // Matches any process with this name, not only the one started here, so an
                // instance that was already running counts as launched.
                if (IsProcessRunning(ConfigurationProcessName))
                {
                    return true;
                }
                Thread.Sleep(100);
            } while (currentTime.AddSeconds(20) > DateTime.Now);
            // After 20 seconds without a match, records the exit code if the process has ended and
            // clears _activeProcess. Cancellation returns earlier without clearing it.
            HandleProcessExited();
            return false;
        }

        private void WaitForProcessToExit(CancellationToken token)
        {
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                if (_activeProcess == null)
                {
                    break;
                }

                if (!IsProcessRunning(ConfigurationProcessName))
                {
                    HandleProcessExited();
                    break;
                }

                Thread.Sleep(100);
            }
        }

        static bool IsProcessRunning(string configurationProcessName)
        {
            return Process.GetProcessesByName(configurationProcessName).Any();
        }


        bool TryLaunchConfigurationProcess(FlowType flowType, CancellationToken token)
        {
            lock (_lockObject)
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                if (_activeProcess != null)
                {
                    return false;
                }

                var fileName = $"{ConfigurationProcessName}.exe";
                var configAppPath = AppPathHelper.GetAppPath(fileName);
                var configAppFullPath = Path.Combine(configAppPath, fileName);
                this.LogInfo($"Starting configuration from path {configAppFullPath}");
                var startArgument = FlowTypeResolver.GetStartupArgumentForFlowType(flowType);

                // With UseShellExecute false, FileName is run directly, so it must be the full
                // path to the executable.
                _activeProcess = new Process
                {
                    StartInfo =
                    {
                        FileName = configAppFullPath,
                        Arguments = startArgument,
                        UseShellExecute = false
                    }
                };

                try
                {
                    return _activeProcess.Start();
                }
                catch (Exception e)
                {
                    this.LogInfo($"Failed to launch application {configAppFullPath} {startArgument}", e);

                    // C# locks are re-entrant, so this nested lock does not deadlock. Reading
                    // ExitCode of a process that never started throws and is caught there, leaving
                    // _result unchanged.
                    HandleProcessExited();
                    return false;
                }
            }
        }

        private void HandleProcessExited()
        {
            lock (_lockObject)
            {
                this.LogInfo("Handle process exited");
                if (_activeProcess == null)
                {
                    this.LogInfo("HandleProcessExited: Already exited");
                    return;
                }
                try
                {
                    // Throws if the process has not exited or never started; the catch then leaves
                    // _result as it was.
                    var resultCode = _activeProcess.ExitCode;
                    _result = ConfigurationResultCodeToConfigurationRequestResult(resultCode);
                    this.LogInfo($"Process exited with code {resultCode}");
                }
                catch (Exception e)
                {
                    //assume success if we don't find an exit code
                    this.LogInfo($"Failed to read exit code, assume success", e);
                }

                try
                {
                    _activeProcess?.Dispose();
                }
                catch
                {
                    //nop
                }
                _activeProcess = null;
            }
        }



        /// <summary>
        /// Exit codes follow ConfigurationResult, whose numbers differ from
        /// ConfigurationRequestResult (Aborted is 2 there and 4 here), so the mapping is explicit.
        /// Code 3 and any unknown code, such as -1, become ConfigurationError.
        /// </summary>
        private ConfigurationRequestResult ConfigurationResultCodeToConfigurationRequestResult(int resultCode)
        {
            if (resultCode == (int)ConfigurationResult.Success)
            {
                return ConfigurationRequestResult.Success;
            }
            if (resultCode == (int)ConfigurationResult.Aborted)
            {
                return ConfigurationRequestResult.Aborted;
            }
            if (resultCode == (int)ConfigurationResult.ArgumentError)
            {
                return ConfigurationRequestResult.ArgumentError;
            }
            return ConfigurationRequestResult.ConfigurationError;
        }
    }
}
