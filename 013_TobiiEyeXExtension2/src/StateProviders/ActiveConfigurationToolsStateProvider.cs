/*
 * Publishes which configuration tools currently show a visible window, as a list of
 * ConfigurationTool under the state path "status.configurationtool.active". The constructor
 * subscribes to the launcher's ApplicationLaunched and ApplicationExit events. Each event maps the
 * application id to a tool, asks the launcher for the process name and hands off to a pool task.
 * That task looks for a visible top-level window owned by a process of that name, then adds the
 * tool to or removes it from a shared list. The list is touched only under _lockObject; each
 * change pushes a fresh copy to the state manager, and GetState answers reads with a copy taken
 * under the same lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Core;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Extension2.StateProviders
{
    [Export(typeof(IActiveConfigurationToolsStateProvider))]
    public class ActiveConfigurationToolsStateProvider : IActiveConfigurationToolsStateProvider
    {
        /// <summary>
        /// Launch polling runs every 100 ms, so this allows about 100 checks before the tool is
        /// treated as not running.
        /// </summary>
        private const int WaitForApplicationToBeVisibleTimeout = 10; //seconds
        /// <summary>
        /// The only path this provider serves; ProvidesPaths and GetState both rely on it.
        /// </summary>
        private static readonly PropertyPath Path = new PropertyPath("status.configurationtool.active");

        /// <summary>
        /// Tools whose window was last seen visible, with no duplicates; guarded by _lockObject.
        /// </summary>
        private readonly IList<ConfigurationTool> _activeConfigurationTools;
        private readonly IConfigApplicationLauncher _configApplicationLauncher;

        private readonly ConcurrentBag<PropertyPath> _providesPaths = new ConcurrentBag<PropertyPath>
            {
                Path
            };

        private readonly IStateManager _stateManager;
        private readonly User32Facade _user32;
        private readonly object _lockObject = new object();

        /// <summary>
        /// Private constructor marked for MEF, which can call it. The provider receives launcher
        /// events from the moment it is composed.
        /// </summary>
        [ImportingConstructor]
        private ActiveConfigurationToolsStateProvider(
            [Import] IConfigApplicationLauncher configApplicationLauncher,
            [Import] IStateManager stateManager,
            [Import] User32Facade user32)
        {
            _configApplicationLauncher = configApplicationLauncher;
            _stateManager = stateManager;
            _user32 = user32;
            _configApplicationLauncher.ApplicationLaunched += ConfigApplicationLauncherOnApplicationLaunched;
            _configApplicationLauncher.ApplicationExit += ConfigApplicationLauncherOnApplicationExit;
            _activeConfigurationTools = new List<ConfigurationTool>();
        }

        /// <summary>
        /// Ids mapped to None are ignored. The process name comes from the launcher, which resolves
        /// the same executable it started.
        /// </summary>
        private void ConfigApplicationLauncherOnApplicationLaunched(object sender, ConfigApplicationLaunchedEventArgs applicationLaunchedEventArgs)
        {
            ConfigurationTool configurationTool = ConvertToConfigTool(applicationLaunchedEventArgs.ApplicationId);
            if (configurationTool == ConfigurationTool.None)
            {
                return;
            }
            HandleProcessLaunched(configurationTool, _configApplicationLauncher.GetProcessName(applicationLaunchedEventArgs.ApplicationId));
        }

        /// <summary>
        /// Duplicates are skipped, so no state is pushed when nothing changed. SetState runs inside
        /// the lock, so pushed lists arrive in the order the changes were made.
        /// </summary>
        private void AddConfigurationTool(ConfigurationTool configurationTool)
        {
            lock (_lockObject)
            {
                if (!_activeConfigurationTools.Contains(configurationTool))
                {
                    _activeConfigurationTools.Add(configurationTool);
                    // A copy is passed, so readers of the state are not changed by later Add or Remove.
                    _stateManager.SetState(StateBag.CreateForValue(Path, new List<ConfigurationTool>(_activeConfigurationTools)));
                }
            }
        }

        /// <summary>
        /// The exit itself does not remove the tool; HandleProcessExited checks for a visible
        /// window first.
        /// </summary>
        private void ConfigApplicationLauncherOnApplicationExit(object sender, ConfigApplicationExitEventArgs applicationExitEventArgs)
        {
            ConfigurationTool configurationTool = ConvertToConfigTool(applicationExitEventArgs.ApplicationId);
            if (configurationTool == ConfigurationTool.None)
            {
                return;
            }
            HandleProcessExited(configurationTool, _configApplicationLauncher.GetProcessName(applicationExitEventArgs.ApplicationId));
        }

        /// <summary>
        /// Removing a tool that is not listed pushes no state, for example after a timed-out launch
        /// of a tool that never showed a window.
        /// </summary>
        private void RemoveConfigurationTool(ConfigurationTool configurationTool)
        {
            lock (_lockObject)
            {
                if (_activeConfigurationTools.Contains(configurationTool))
                {
                    _activeConfigurationTools.Remove(configurationTool);
                    _stateManager.SetState(StateBag.CreateForValue(Path, new List<ConfigurationTool>(_activeConfigurationTools)));
                }
            }
        }

        /// <summary>
        /// Returns a completed task. Any path other than status.configurationtool.active gives a
        /// task whose result is null.
        /// </summary>
        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            if (pathToState.Equals(Path))
            {
                // Copies the list under the lock, so the result is not changed by Add or Remove
                // running on a pool thread.
                lock (_lockObject)
                {
                    IList<ConfigurationTool> snapshot = new List<ConfigurationTool>(_activeConfigurationTools);
                    return Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, snapshot));
                }
            }
            return Task.FromResult<IStateBag>(null);
        }

        public IEnumerable<PropertyPath> ProvidesPaths { get { return _providesPaths; } }

        /// <summary>
        /// Each listed id maps to its own tool; any other id maps to None, which both event
        /// handlers ignore.
        /// </summary>
        private ConfigurationTool ConvertToConfigTool(ConfigApplicationId configApplicationId)
        {
            switch (configApplicationId)
            {
                case ConfigApplicationId.CalibrateEyeXIdent:
                    return ConfigurationTool.CalibrationAndPreferences;
                case ConfigApplicationId.CalibrateEyeX:
                    return ConfigurationTool.Calibrate;
                case ConfigApplicationId.CalibrateEyeXGuest:
                    return ConfigurationTool.CalibrateGuest;
                case ConfigApplicationId.TrackingStatus:
                    return ConfigurationTool.TrackingStatus;
                case ConfigApplicationId.TestEyeTracking:
                    return ConfigurationTool.TestEyeTracking;
                case ConfigApplicationId.ConfigurationPage:
                    return ConfigurationTool.ConfigurationPage;
                case ConfigApplicationId.ResolveProfile:
                    return ConfigurationTool.ResolveProfile;
                case ConfigApplicationId.Diagnostics:
                    return ConfigurationTool.Diagnostics;
                case ConfigApplicationId.SetupEyeXDisplay:
                    return ConfigurationTool.SetupDisplay;
                case ConfigApplicationId.ConfigurationEyeCapture:
                    return ConfigurationTool.EyeCapture;
                case ConfigApplicationId.FirmwareUpgrade:
                    return ConfigurationTool.FirmwareUpgrade;
                case ConfigApplicationId.CalibrateEyeXRetail:
                    return ConfigurationTool.CalibrateRetail;
                default:
                    return ConfigurationTool.None;
            }
        }

        /// <summary>
        /// A null or empty process name, which GetProcessName returns when no path is found, means
        /// the tool is never tracked. Otherwise it polls for a visible window: the first hit adds
        /// the tool, and no hit within 10 seconds removes it, which also clears an entry left by an
        /// earlier launch.
        /// </summary>
        private void HandleProcessLaunched(ConfigurationTool configurationTool, string processName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                return;
            }

            // The loop runs on the pool so the thread raising ApplicationLaunched is not blocked
            // by polling.
            Task.Run(() =>
            {
                // Until application became visible
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                while (true)
                {
                    if (IsProcessActive(processName))
                    {
                        AddConfigurationTool(configurationTool);
                        return;
                    }

                    // Lets wait 100ms before next check
                    Thread.Sleep(100);

                    // The timeout is checked after the sleep, so the last check happens just under
                    // 10 seconds after the start.
                    if (stopwatch.Elapsed.TotalSeconds >= WaitForApplicationToBeVisibleTimeout)
                    {
                        // Timeout
                        RemoveConfigurationTool(configurationTool);
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// Makes a single check rather than polling. Several ids can share one executable; for
        /// example, CalibrateEyeX and CalibrateEyeXGuest both resolve to
        /// Tobii.EyeX.Configuration.exe by default. So if another instance with that name still
        /// shows a window, the tool stays listed; otherwise it is removed.
        /// </summary>
        private void HandleProcessExited(ConfigurationTool configurationTool, string processName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                return;
            }

            Task.Run(() =>
            {
                if (IsProcessActive(processName))
                {
                    AddConfigurationTool(configurationTool);
                }
                else
                {
                    RemoveConfigurationTool(configurationTool);
                }
            });
        }

        /// <summary>
        /// True only when some process with this name owns a visible top-level window. Each
        /// matching process is tried in turn, with its id passed to the enumeration callback
        /// through lParam. Failures are logged and count as not active.
        /// </summary>
        private bool IsProcessActive(string processName)
        {
            try
            {
                var runningProcesses = Process.GetProcessesByName(processName);
                if (runningProcesses.Any())
                {
                    // Process is running but its probably still loading, it should have a visible window with a thread running on the process so let's verify that
                    foreach (var process in runningProcesses)
                    {
                        int processId = process.Id;
                        IntPtr lParam= new IntPtr(processId);
                        // EnumWindows calls CheckIfProcessWindowIsVisible for each top-level
                        // window until the callback returns false.
                        var errorCode = _user32.EnumWindows(CheckIfProcessWindowIsVisible, lParam);
                        // EnumWindows return 0 if it was interrupted.   http://msdn.microsoft.com/en-us/library/windows/desktop/ms633497(v=vs.85).aspx#return_value
                        if (!errorCode)
                        {
                            // We found a visible window that matched the processid
                            return true;
                        }
                    }
                }
            }
            catch(Exception exception)
            {
                this.LogInfo("Failed to check if config tool process is active :  " + processName + ", " + exception);
            }
            return false;
        }

        // Checks if the process has a visible window open and that an application window is associated with the process
        private bool CheckIfProcessWindowIsVisible(IntPtr hWnd, int lParam)
        {
            // Returning true moves EnumWindows on to the next window, and returning false stops
            // it. It stops at the first visible window whose owning process id, or the id of the
            // thread that created it, equals lParam, after logging that window's title.
            if (_user32.IsWindowVisible(hWnd))
            {
                var launchedProcessId = lParam;
                uint processId;
                var threadId = _user32.GetWindowThreadProcessId(hWnd, out processId);
                // Check if process is the same as this one.
                if (processId == launchedProcessId || threadId == launchedProcessId)
                {
                    // The title is read into a 256-character buffer, so longer titles are cut
                    // short in the log.
                    StringBuilder sb = new StringBuilder(256);
                    _user32.GetWindowText(hWnd, sb, sb.Capacity);
                    this.LogInfo(string.Format("Visible window {0} for ProcessId {1} ThreadId {2} LaunchedProcessId {3}", sb.ToString(), processId, threadId,  launchedProcessId));                    
                    return false;
                }
            }
            return true;
        }

    }
}
