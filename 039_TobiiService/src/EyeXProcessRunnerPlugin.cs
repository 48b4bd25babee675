/*
 * Supervises two EyeX processes through a pair of process runners, which DoRun sets up. OnStop
 * stops whichever runners exist and blocks until they finish. Each wakeup watcher waits on a named
 * inter-process auto-reset event and forces a start attempt that ignores the runner's ban every
 * time that event is signalled. A EULA helper decides whether processes may start for a session,
 * and Dispose releases that helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Service.EulaUtil;
using Tobii.Service.Plugin.Interface;
using Tobii.Service.TemporaryCommon;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Processes;
using static System.Diagnostics.Contracts.Contract;

namespace Tobii.Service
{
    /// <summary>
    /// A service wrapper that will monitor EyeX processes and respawn them upon crash.
    /// </summary>
    public sealed partial class EyeXProcessRunnerPlugin : TobiiServicePlugin, IDisposable
    {
        public override string Name { get { return "EyeX Service"; } }

        /// <summary>
        /// Stay null until set up, which is why OnStop checks each one before stopping it.
        /// </summary>
        private ProcessRunner _engineStarter;
        private ProcessRunner _interactionStarter;
        /// <summary>
        /// Each thread runs one of the wakeup watcher loops below.
        /// </summary>
        private Thread _engineWakeupThread;
        private Thread _interactionWakeupThread;

        /// <summary>
        /// Lets Dispose run its cleanup at most once.
        /// </summary>
        private bool _disposedValue;

        private readonly IEulaHelper _eulaHelper;

        public EyeXProcessRunnerPlugin()
        {
            _eulaHelper = new EulaHelper();
        }

        protected override void DoRun()
        {
            RegisterEyeXEngine();
            RegisterEyeXInteraction();
        }

        protected override void OnStop()
        {
            var tasks = new List<Task>(3);
            
            if (_interactionStarter != null)
            {
                tasks.Add(_interactionStarter.StopAsync());
            }

            if (_engineStarter != null)
            {
                tasks.Add(_engineStarter.StopAsync());
            }

            // Both stop tasks are started before this wait, so the two runners shut down
            // concurrently. If neither runner was created, the array is empty and the wait returns
            // at once.
            Task.WaitAll(tasks.ToArray());
        }

        public override void ReceiveMessage(ITobiiServiceMessage serviceMessage)
        {
            
        }

        private bool IsEyeXInteractionEnabledFor(uint activeSessionId)
        {
            var value = Registry.GetValue(TemporaryCommon.EyeXInteractionConstants.CommonSettingsRoot,
                "InteractionEnabled", null) as string;
            // A missing or non-string value counts as enabled, and the match ignores case. For
            // example, "True" enables interaction, while "false" or "1" disables it.
            return value == null || value.ToLower() == "true";
        }

        private bool IsReadyToStartProcesses(uint activeSessionId)
        {
            // Ready when no EULA wait is required, or when this session has already accepted it.
            var readyToStartProcesses = !_eulaHelper.ShouldWaitForEula() || _eulaHelper.IsEulaAccepted(activeSessionId);
            // Runs on every call, whatever the result, so a later acceptance can be noticed.
            _eulaHelper.WatchForEulaAcceptanceChange(activeSessionId);
            return readyToStartProcesses;
        }

        private void RunEngineWakeupWatcher()
        {
            this.LogInfo("Creating sync event handle 'wakeup engine'");
            using (var wakeUpWatcher = InterProcessSignaller.CreateEventHandler(InterProcessSignals.WakeupEngine,
                EventResetMode.AutoReset, InterProcessSignaller.AccessRights.SynchronizingAccess))
            {
                this.LogInfo("Created sync event handle 'wakeup engine'");

                // The running flag is checked only after each wakeup. Once the runner stops, the
                // thread stays blocked in Wait until the next signal arrives.
                while (_engineStarter.IsRunning)
                {
                    // With AutoReset, each signal releases one wait and then resets, so each
                    // signal causes exactly one start attempt.
                    wakeUpWatcher.Wait();
                    this.LogInfo("Engine wakeup was triggered");
                    _engineStarter.MakeStartAttemptIgnoringBan();
                }
            }
        }

        private void RunInteractionWakeupWatcher()
        {
            this.LogInfo("Creating sync event handle 'wakeup interaction'");
            using (var wakeUpWatcher = InterProcessSignaller.CreateEventHandler(InterProcessSignals.WakeupInteraction,
                EventResetMode.AutoReset, InterProcessSignaller.AccessRights.SynchronizingAccess))
            {
                this.LogInfo("Created sync event handle 'wakeup interaction'");
                while (_interactionStarter.IsRunning)
                {
                    wakeUpWatcher.Wait();
                    this.LogInfo("Interaction wakeup was triggered");
                    _interactionStarter.MakeStartAttemptIgnoringBan();
                }
            }
        }

        private static string GetEnginePath()
        {
            return GetFullPathFor("Tobii.EyeX.Engine.exe");
        }

        private static string GetInteractionPath()
        {
            return GetFullPathFor("Tobii.EyeX.Interaction.exe");
        }

        private static string GetFullPathFor(string processFileName)
        {
            var processesPath = AppPathHelper.GetAppPath(processFileName);
            // When no app path is found, null goes back to the caller instead of being combined
            // with the file name.
            if (processesPath == null)
            {
                return null;
            }
            return Path.Combine(processesPath, processFileName);
        }
        
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // The EULA helper is released only when called from the public Dispose.
                if (disposing)
                {
                    (_eulaHelper as IDisposable)?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector not to run a finalizer for this object, since cleanup
            // has already happened.
            GC.SuppressFinalize(this);
        }
    }
}
