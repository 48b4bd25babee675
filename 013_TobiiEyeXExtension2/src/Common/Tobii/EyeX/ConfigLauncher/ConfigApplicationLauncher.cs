/*
 * Starts configuration applications as separate processes and reports their lifecycle. TryLaunch
 * resolves the path and switch through ApplicationResolver. It then starts a background watcher
 * that records a usage statistic once a process of that name appears, and finally starts the
 * process with Exited events enabled. Started processes are held in _activeProcesses, which is
 * shared by the launching thread, the thread raising Exited and Dispose, so every access locks
 * that list. ApplicationLaunched fires right after a successful start, and ApplicationExit fires
 * when the process ends, carrying the exit code mapped to Success, Canceled or Failure. Disposing
 * tries to kill and then disposes each process still held.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Extension2.Common.Tobii.EyeX.ConfigLauncher
{    
    /// <summary>
    /// Exported through MEF as IConfigApplicationLauncher.
    /// </summary>
    [Export(typeof(IConfigApplicationLauncher))]
    public sealed class ConfigApplicationLauncher : DisposableBase, IConfigApplicationLauncher
    {
        private readonly ApplicationResolver _applicationResolver;
        public event EventHandler<ConfigApplicationExitEventArgs> ApplicationExit;
        public event EventHandler<ConfigApplicationLaunchedEventArgs> ApplicationLaunched;

        /// <summary>
        /// Processes that were started and not yet removed on exit or disposal; guarded by locking
        /// the list itself.
        /// </summary>
        private readonly List<Process> _activeProcesses = new List<Process>();

        [ImportingConstructor]
        public ConfigApplicationLauncher([Import] IStateManager stateManager)
        {            
            // The resolver extension is created here rather than imported, so default paths for
            // this launcher always come from ApplicationResolverExtension.
            var applicationResolverExtension = new ApplicationResolverExtension();            
            _applicationResolver = new ApplicationResolver(stateManager, applicationResolverExtension);
        }

        /// <summary>
        /// Polls every 100 ms for a process with the given name and records "usages.config.started"
        /// once it appears. The deadline is checked after each sleep, so it gives up after roughly
        /// 20 seconds (about 200 checks) without recording anything.
        /// </summary>
        private void CheckForLaunchedApplication(ConfigApplicationId applicationId, string processName)
        {
            var startTime = DateTime.Now;
            while (true)
            {
                if (Process.GetProcessesByName(processName).Any())
                {
                    // Process is running
                    StatisticRecorder.Record("usages.config.started", applicationId);
                    break;
                }

                // Process isnt running, lets wait for a while
                Thread.Sleep(100);

                if (!(startTime.AddSeconds(20) > DateTime.Now))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Strips the folder and extension to get the name Process.GetProcessesByName expects.
        /// Example: a path ending in \Tobii.EyeX.Config.exe gives Tobii.EyeX.Config. A null or
        /// empty path, or one ending in a separator, yields null.
        /// </summary>
        private static string GetProcessNameFromPath(string fullFilePath)
        {
            if (string.IsNullOrEmpty(fullFilePath))
            {
                return null;
            }
            var processName = Path.GetFileName(fullFilePath);
            if (string.IsNullOrEmpty(processName))
            {
                return null;
            }
            var extension = Path.GetExtension(fullFilePath);
            if (!string.IsNullOrEmpty(extension))
            {
                processName = processName.Replace(extension, string.Empty);
            }
            return processName;
        }

        /// <summary>
        /// Resolves the same path TryLaunch uses, so the result is the name of the process this
        /// launcher starts for that id. The state provider calls this from its event handlers.
        /// </summary>
        public string GetProcessName(ConfigApplicationId applicationId)
        {
            string path, arguments;
            _applicationResolver.GetPathAndCommandLineArguments(applicationId, out path, out arguments);

            if (path == null)
            {
                this.LogError("Cannot find the path for application " + applicationId);
                return null;
            }

            return GetProcessNameFromPath(path);
        }

        /// <summary>
        /// Returns true once the process has started, not when it finishes. The extra args are
        /// appended after the resolved switch with one space; for example, CalibrateEyeX with the
        /// default args gives "-C " with a trailing space.
        /// </summary>
        public bool TryLaunch(ConfigApplicationId applicationId, string args = "")
        {
            this.LogInfo("Try launch application " + applicationId + " with arguments " + args);
            string path, arguments;
            _applicationResolver.GetPathAndCommandLineArguments(applicationId, out path, out arguments);
            if (path == null)
            {
                this.LogError("Cannot find the path for application " + applicationId);
                return false;
            }

            // Make sure the application has started and is until it becomes visible
            TryCheckForLaunchedApplication(applicationId, path);
            
            this.LogInfo("Launching application " + applicationId + " with arguments " + arguments + " " + args);
            return RunProcessAsync(applicationId, path, arguments + " " + args);
        }

        /// <summary>
        /// The watcher is set up before the process itself is started. If a process with that name
        /// is already running, no watcher starts, so relaunching a running tool records no
        /// statistic. Any exception is logged and does not stop the launch.
        /// </summary>
        private void TryCheckForLaunchedApplication(ConfigApplicationId applicationId, string fullFilePath)
        {
            try
            {
                var name = GetProcessNameFromPath(fullFilePath);
                if (string.IsNullOrEmpty(name))
                {
                    return;
                }
                if (Process.GetProcessesByName(name).Any())
                {
                    // Application has already started.
                    return;
                }
                // The poll runs on a pool task so that TryLaunch does not wait up to 20 seconds.
                Task.Factory.StartNew(() =>
                    CheckForLaunchedApplication(applicationId, name));                
            }
            catch (Exception e)
            {
                this.LogError(string.Format("Failed to check for application launched {0} exception = {1}", applicationId, e));
            }
        }

        /// <summary>
        /// Processes are taken out of the list first, so an Exited handler that runs afterwards
        /// finds nothing to remove.
        /// </summary>
        protected override void Dispose(bool isDisposingManagedResources)
        {
            List<Process> processes;
            lock (_activeProcesses)
            {
                processes = new List<Process>(_activeProcesses);
                _activeProcesses.Clear();
            }

            // Outside the lock: disposing a process waits for its running Exited handler, which
            // takes the lock.
            foreach (var process in processes)
            {
                try
                {
                    // Kill can fail when the process ended after the snapshot. Both exceptions are
                    // swallowed so the remaining processes are still killed and disposed.
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                    // The process has already exited.
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // The process is already terminating.
                }
                process.Dispose();
            }
        }

        private bool RunProcessAsync(ConfigApplicationId applicationId, string path, string args = "")
        {
            // EnableRaisingEvents is required for Process to raise Exited at all.
            var process = new Process
            {
                    StartInfo =
                        {
                            FileName = path,
                            Arguments = args,
                        },
                    EnableRaisingEvents = true
            };
                
            // The handler is attached before Start so that an early exit is still reported. The
            // lambda captures this process and id.
            process.Exited += (sender, eventArgs) => HandleProcessExit(applicationId, process);

            try
            {
                process.Start();
                // The process is added only after Start succeeds, so a failed start never leaves
                // an entry.
                lock (_activeProcesses)
                {
                    _activeProcesses.Add(process);
                }
                RaiseProcessLaunched(applicationId);
            }
            catch (Exception e)
            {
                // On any start failure, such as a missing file, the error is logged, the unstarted
                // Process is disposed and false is returned; no event fires.
                this.LogError(string.Format("Failed to launch application {0} {1} exception = {2}", path, args, e));
                process.Dispose();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on the thread that raises Exited. ExitCode is read before the process is disposed
        /// at the end, and ApplicationExit subscribers run before the process leaves the list.
        /// </summary>
        private void HandleProcessExit(ConfigApplicationId applicationId, Process process)
        {
            if (process.ExitCode != (int)ConfigApplicationExitCode.Success &&
                process.ExitCode != (int)ConfigApplicationExitCode.Canceled)
            {
                this.LogInfo("Failed running application " + applicationId + " with error code " + process.ExitCode);
            }

            RaiseProcessExit(applicationId, process.ExitCode);

            lock (_activeProcesses)
            {
                // The entry may already be gone if Dispose cleared the list first.
                if (_activeProcesses.Contains(process))
                {
                    _activeProcesses.Remove(process);
                }
            }
            process.Dispose();
        }

        private void RaiseProcessExit(ConfigApplicationId applicationId, int exitCode)
        {
            // The handler is copied to a local so that an unsubscribe on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var eventHandler = ApplicationExit;
            if (eventHandler != null)
                eventHandler(this, new ConfigApplicationExitEventArgs(applicationId, ToApplicationExitCode(exitCode)));
        }

        private void RaiseProcessLaunched(ConfigApplicationId applicationId)
        {
            var eventHandler = ApplicationLaunched;
            if (eventHandler != null)
                eventHandler(this, new ConfigApplicationLaunchedEventArgs(applicationId));
        }

        /// <summary>
        /// Any code other than the Success or Canceled values maps to Failure, so the event always
        /// carries one of three known values.
        /// </summary>
        private static ConfigApplicationExitCode ToApplicationExitCode(int exitCode)
        {
            if (exitCode == (int)ConfigApplicationExitCode.Success)
            {
                return ConfigApplicationExitCode.Success;                
            }
            if (exitCode == (int)ConfigApplicationExitCode.Canceled)
            {
                return ConfigApplicationExitCode.Canceled;                
            }
            return ConfigApplicationExitCode.Failure;
        }
    }
}
