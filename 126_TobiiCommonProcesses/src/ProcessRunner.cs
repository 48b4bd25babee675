using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Tobii.Tech.NETCommon.Processes
{
    /// <summary>
    /// Keeps one process running in the active session: starts it when the predicates allow and no
    /// installation holds the global mutex, restarts it when it exits with a growing delay, and bans
    /// restarts after repeated quick exits until MakeStartAttemptIgnoringBan.
    /// </summary>
    public sealed class ProcessRunner : IProcessRunner
    {
        private const int MaxQuickExits = 5;
        private static readonly TimeSpan StableRunTime = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan MaxRestartDelay = TimeSpan.FromSeconds(30);

        private readonly ProcessRunnerArgs _args;
        private readonly Guid _globalMutex;
        private readonly LogDelegate _logInfo;
        private readonly LogDelegate _logError;
        private readonly LogDelegate _logDebug;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private readonly object _lock = new object();
        private Thread _thread;
        private Process _process;
        private DateTime _startTime;
        private DateTime _nextStartTime;
        private int _quickExits;
        private bool _banned;

        public ProcessRunner(ProcessRunnerArgs args, Guid globalMutex)
            : this(args, globalMutex, m => args.Logger?.LogInfo(m), m => args.Logger?.LogError(m), m => args.Logger?.LogDebug(m))
        {
        }

        public ProcessRunner(ProcessRunnerArgs args, Guid globalMutex, LogDelegate logInfo, LogDelegate logError, LogDelegate logDebug)
        {
            _args = args;
            _globalMutex = globalMutex;
            _logInfo = logInfo;
            _logError = logError;
            _logDebug = logDebug;
        }

        public bool IsRunning { get; private set; }

        public void Start()
        {
            lock (_lock)
            {
                if (IsRunning)
                {
                    return;
                }
                IsRunning = true;
                _stopEvent.Reset();
                _thread = new Thread(Supervise) { IsBackground = true, Name = "ProcessRunner " + _args.Name };
                _thread.Start();
            }
        }

        public Task StopAsync()
        {
            return Task.Run(() =>
            {
                _stopEvent.Set();
                _thread?.Join();
                Process process;
                lock (_lock)
                {
                    IsRunning = false;
                    process = _process;
                    _process = null;
                }

                if (process != null && !process.HasExited)
                {
                    _logInfo($"[{_args.Name}] Stopping process {process.Id}");
                    ProcessTerminator.StopAndWaitForShutdown(process, _logInfo, _logError);
                }
                process?.Dispose();
            });
        }

        public void MakeStartAttemptIgnoringBan()
        {
            lock (_lock)
            {
                _banned = false;
                _quickExits = 0;
                _nextStartTime = DateTime.MinValue;
                if (IsRunning)
                {
                    Poll();
                }
            }
        }

        public void Dispose()
        {
            StopAsync().Wait();
            _stopEvent.Dispose();
        }

        private void Supervise()
        {
            do
            {
                try
                {
                    lock (_lock)
                    {
                        Poll();
                    }
                }
                catch (Exception e)
                {
                    _logError($"[{_args.Name}] Supervision failed: {e.Message}");
                }
            }
            while (!_stopEvent.WaitOne(_args.PollInterval));
        }

        private void Poll()
        {
            if (_process != null)
            {
                if (!_process.HasExited)
                {
                    return;
                }
                _logInfo($"[{_args.Name}] Process {_process.Id} exited with code {_process.ExitCode}");
                _process.Dispose();
                _process = null;
                ScheduleRestart(DateTime.UtcNow - _startTime < StableRunTime);
            }

            if (_banned || DateTime.UtcNow < _nextStartTime)
            {
                return;
            }

            if (IsGlobalMutexHeld())
            {
                _logDebug($"[{_args.Name}] Installation in progress, not starting");
                return;
            }

            var sessionId = ProcessHelper.GetActiveSessionId();
            if (_args.StartPredicate?.Invoke(sessionId) == false || _args.ShouldStartAfterEulaCheckPredicate?.Invoke(sessionId) == false)
            {
                return;
            }

            _process = Process.GetProcessesByName(_args.ProcessName).FirstOrDefault(p => p.SessionId == sessionId);
            if (_process != null)
            {
                _logInfo($"[{_args.Name}] Supervising running process {_process.Id}");
            }
            else
            {
                _process = Launch(sessionId);
            }
            _startTime = DateTime.UtcNow;
            if (_process == null)
            {
                ScheduleRestart(true);
            }
        }

        private Process Launch(uint sessionId)
        {
            var cmdLine = _args.GetCommandLine();
            if (cmdLine == null)
            {
                _logError($"[{_args.Name}] No command line to start");
                return null;
            }

            var launchArgs = new LaunchProcessArgs
            {
                CmdLine = cmdLine,
                UserToken = ProcessHelper.QueryUserToken(sessionId),
                Logger = _args.Logger,
                UiAccess = _args.UiAccess,
                HighIntegrity = _args.HighIntegrity
            };
            try
            {
                if (launchArgs.UserToken == IntPtr.Zero)
                {
                    return ProcessHelper.LaunchProcessAsCurrentUser(launchArgs, out var process, m => _logInfo(m)) ? process : null;
                }

                if (!ProcessHelper.LaunchProcessAsActiveLoggedOnUser(launchArgs, out var procInfo, m => _logInfo(m)))
                {
                    return null;
                }
                NativeMethods.CloseHandle(procInfo.hThread);
                NativeMethods.CloseHandle(procInfo.hProcess);
                return Process.GetProcessById(procInfo.dwProcessId);
            }
            catch (Exception e)
            {
                _logError($"[{_args.Name}] Failed to start \"{cmdLine}\": {e.Message}");
                return null;
            }
            finally
            {
                if (launchArgs.UserToken != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(launchArgs.UserToken);
                }
            }
        }

        /// <summary>
        /// An installation holds the global mutex while it runs. Only opened, never created, so the
        /// check cannot keep the installer from taking it.
        /// </summary>
        private bool IsGlobalMutexHeld()
        {
            try
            {
                if (!Mutex.TryOpenExisting($"Global\\{{{_globalMutex}}}", out var mutex))
                {
                    return false;
                }
                mutex.Dispose();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// A run shorter than StableRunTime (or a failed start) doubles the delay before the next
        /// start, from one second up to MaxRestartDelay; MaxQuickExits of them in a row ban restarts.
        /// </summary>
        private void ScheduleRestart(bool quickExit)
        {
            _quickExits = quickExit ? _quickExits + 1 : 0;
            if (_quickExits >= MaxQuickExits)
            {
                _banned = true;
                _logError($"[{_args.Name}] Exited {_quickExits} times in a row shortly after start; restarts banned");
                return;
            }

            var delay = TimeSpan.FromSeconds(Math.Min(Math.Pow(2, Math.Max(_quickExits - 1, 0)), MaxRestartDelay.TotalSeconds));
            _nextStartTime = DateTime.UtcNow + delay;
            _logDebug($"[{_args.Name}] Next start in {delay.TotalSeconds} s");
        }
    }
}
