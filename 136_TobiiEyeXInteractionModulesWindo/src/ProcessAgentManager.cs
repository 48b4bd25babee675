/*
 * Keeps one ProcessAgent registered with the interaction host while a matching process runs. OnRun
 * enables the manager and searches for the process. If none matches, a delayed retry repeats the
 * search until it succeeds or OnHalt disables the manager. Once a process is found, its Exited
 * event unregisters the agent and restarts the retry loop. A star agent skips the search and is
 * registered under "*". Every state change happens under _registrationLock, which nested calls on
 * the same thread re-enter.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.EyeX.Interaction.Core;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class ProcessAgentManager : RunnableBase
    {
        private readonly IProcessManager _processManager;
        private readonly IHost _interactionHost;
        private readonly ProcessInfoFactory _processInfoFactory;
        private readonly ProcessSearchParams _processSearchParams;
        private readonly ProcessAgent _processAgent;
        /// <summary>
        /// Guards _isEnabled and _process; Monitor locks are re-entrant, so OnRun, OnHalt and the
        /// Exited handler can call the locking helpers while they hold it.
        /// </summary>
        private readonly object _registrationLock = new object();
        
        /// <summary>
        /// Set by OnRun and cleared by OnHalt; it is checked before every registration and every
        /// retry, so a halt ends the retry loop.
        /// </summary>
        private bool _isEnabled;
        /// <summary>
        /// The process the agent is registered for; it is null while searching, for a star agent,
        /// and after unregistration.
        /// </summary>
        private IProcess _process;

        internal ProcessAgentManager(InitParams initParams, ProcessSearchParams processSearchParams) : this (initParams, processSearchParams, 
            new ProcessAgent(processSearchParams.AgentName))
        {
        }

        internal ProcessAgentManager(InitParams initParams, ProcessSearchParams processSearchParams, ProcessAgent processAgent) : base(null)
        {
            _processManager = initParams.ProcessManager;
            _interactionHost = initParams.InteractionHost;
            _processInfoFactory = initParams.ProcessInfoFactory;
            _processSearchParams = processSearchParams;
            _processAgent = processAgent;
        }
        
        public IProcess Process => _process;
        internal ProcessAgent Agent => _processAgent;
        protected override string FeatureName => "Process agent";

        protected override System.Threading.Tasks.Task OnRun()
        {
            lock (_registrationLock)
            {
                _isEnabled = true;
                RegisterAgent();
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override System.Threading.Tasks.Task OnHalt()
        {
            lock (_registrationLock)
            {
                _isEnabled = false;
                UnregisterAgent();
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void RegisterAgent()
        {
            lock (_registrationLock)
            {
                if (!_isEnabled) return;
                // Returning when a process is already held keeps a late retry from registering the
                // same agent a second time.
                if (_process != null) return;

                if (_processSearchParams.IsStarAgent)
                {
                    // A star agent has no process, so _process stays null and no Exited handler or
                    // retry is set up.
                    _interactionHost.AddInteractorAgent(_processAgent, "*");
                    return;
                }

                if (!TryFindProcess())
                {
                    RunDelayedRetryTask();
                    return;
                }

                Log.LogDebug(this,
                    $"Registering process agent for process id: {_process.Id} manager: {GetType().Name}");

                // Window agents get the process id before the host sees the agent under that id.
                _processAgent.OnRegistering(_process.Id);
                _interactionHost.AddInteractorAgent(_processAgent, _process.Id.ToString());
            }
        }

        private bool TryFindProcess()
        {
            try
            {
                var processes = System.Diagnostics.Process.GetProcessesByName(_processSearchParams.ProcessName);
                if (processes.Length == 0) return false;

                int processId;
                try
                {
                    // A candidate passes when MainWindowHandleCanBeZero is null or true, or its
                    // main window handle is nonzero, and when StartArgsCheckFunc is null or
                    // accepts its start arguments. The first candidate that passes is taken.
                    var process = System.Linq.Enumerable.FirstOrDefault(
                        processes, p =>
                            (!_processSearchParams.MainWindowHandleCanBeZero.HasValue ||
                             _processSearchParams.MainWindowHandleCanBeZero.Value ||
                             p.MainWindowHandle != IntPtr.Zero) &&
                            (_processSearchParams.StartArgsCheckFunc == null ||
                             _processSearchParams.StartArgsCheckFunc(_processInfoFactory.CreateProcessInfo(p.Id)
                                 .StartArguments)));

                    if (process == null) return false;

                    processId = process.Id;
                }
                finally
                {
                    // Every Process object returned by GetProcessesByName is disposed, the match
                    // included; only its id is kept for the lookup below.
                    foreach (var p in processes) p.Dispose();
                }
                // The id is resolved to the process manager's own IProcess. If that fails, the
                // process counts as not found and the caller schedules a retry.
                if (!_processManager.TryGetProcess(processId, out var windowsCoreProcess)) return false;

                try
                {
                    // Exited is raised only once this is enabled. If setting it throws, the search
                    // fails and is retried later.
                    windowsCoreProcess.EnableRaisingEvents = true;
                }
                catch (Exception)
                {
                    return false;
                }

                _process = windowsCoreProcess;
                _process.Exited += ProcessOnExited;

                return true;
            }
            catch
            {
                // Any other exception counts as not found too, for example one from listing
                // processes or reading start arguments.
                return false;
            }
        }
        
        /// <summary>
        /// After unregistering, the retry loop looks for a new instance of the matching process.
        /// </summary>
        private void ProcessOnExited(object sender, EventArgs eventArgs)
        {
            lock (_registrationLock)
            {
                UnregisterAgent();
                RunDelayedRetryTask();
            }
        }

        private void RunDelayedRetryTask()
        {
            lock (_registrationLock)
            {
                if (!_isEnabled) return;

                // The continuation calls RegisterAgent after RetryDelayMs, which is 3000 ms by
                // default. RegisterAgent checks _isEnabled again, so a halt during the delay stops
                // the loop.
                Task
                    .Delay(_processSearchParams.RetryDelayMs)
                    .ContinueWith((t) => RegisterAgent());
            }
        }

        private void UnregisterAgent()
        {
            lock (_registrationLock)
            {
                // -1 is passed when no process is held, for example when a star agent is halted or
                // a halt comes mid-search.
                _processAgent.OnUnregistering(_process != null ? _process.Id : -1);
                _interactionHost.RemoveInteractorAgent(_processAgent, null);

                Log.LogDebug(this, $"Unregistering process agent for process manager: {GetType().Name}");

                if (_process != null)
                {
                    // Detaching Exited stops a late exit of the old process from unregistering an
                    // agent that is now registered for a new one.
                    _process.Exited -= ProcessOnExited;
                    _process = null;
                }
            }
        }

        /// <summary>
        /// Bundles the manager's dependencies so the container can build every manager subclass
        /// from one registered component.
        /// </summary>
        internal class InitParams
        {
            public InitParams(IProcessManager processManager, IHost interactionHost, ProcessInfoFactory processInfoFactory)
            {
                ProcessManager = processManager;
                InteractionHost = interactionHost;
                ProcessInfoFactory = processInfoFactory;
            }

            public IProcessManager ProcessManager { get; set; }
            public IHost InteractionHost { get; set; }
            public ProcessInfoFactory ProcessInfoFactory { get; set; }
        }
    }
}
