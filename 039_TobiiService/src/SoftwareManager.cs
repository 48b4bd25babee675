/*
 * Runs the per-session software stack. After Start subscribes to session changes, a valid session
 * event builds a SoftwareHandler and a notification starter for that session, then starts the
 * handler. Setup reads the session's system configuration path, builds an exit watcher over a file
 * watcher on it, the module handlers and a session EULA helper, and shares that EULA helper with
 * the notification starter. A switch to a different session stops the old handler with SessionEnd
 * first. When no path is found, events are unsubscribed and re-subscribed after a delay.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Service.EulaUtil;
using Tobii.Service.NotificationStarter;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Service
{
    internal sealed class SoftwareManager : DisposableBase
    {
        /* time we wait for the setup after the session for the new session to check if we are still supposed
         * to run.
         */
        private readonly TimeSpan _delayedSetupTimeout = TimeSpan.FromSeconds(1.0);
        private readonly IUserFolderHelper _userFolderHelper;
        private readonly IFileWatcherFactory _fileWatcherFactory;
        private readonly ISystemConfigurationFactory _systemConfigurationFactory;
        private readonly IModuleHandlerFactory _moduleHandlerFactory;
        private readonly IEulaHelperFactory _eulaHelperFactory;
        private readonly IPerUserSettingsHelper _perUserSettingsHelper;
        private readonly IEnvironment _environment;
        private readonly ITimerFactory _timerFactory;
        private readonly ISessionWatcher _sessionWatcher;
        private readonly IRecordStatistics _statisticsRecorder;
        private readonly Func<IEulaHelper, AppNotificationStarter> _createNotificationStarter;
        /// <summary>
        /// Null until the first successful setup; replaced by each later successful setup.
        /// </summary>
        private SoftwareHandler _softwareHandler;
        private AppNotificationStarter _notificationStarter;
        private readonly ThrottledInvoker _delayedSetupInvoker;
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
            Justification = "This is a POD and has no managed or unmanaged objects to dispose")]
        private SessionId _sessionId;
        /// <summary>
        /// Serialises session setup so concurrent change events cannot build two handlers at once.
        /// </summary>
        private readonly object _lock;

        public SoftwareManager(IUserFolderHelper userFolderHelper, IFileWatcherFactory fileWatcherFactory,
            ISystemConfigurationFactory systemConfigurationFactory,
            IModuleHandlerFactory moduleHandlerFactory, IEulaHelperFactory eulaHelperFactory,
            IPerUserSettingsHelper perUserSettingsHelper, IEnvironment environment, ITimerFactory timerFactory,
            ISessionWatcher sessionWatcher, IRecordStatistics statisticsRecorder,
            Func<IEulaHelper, AppNotificationStarter> createNotificationStarter)
        {
            _userFolderHelper = userFolderHelper;
            _fileWatcherFactory = fileWatcherFactory;
            _systemConfigurationFactory = systemConfigurationFactory;
            _moduleHandlerFactory = moduleHandlerFactory;
            _eulaHelperFactory = eulaHelperFactory;
            _perUserSettingsHelper = perUserSettingsHelper;
            _environment = environment;
            _timerFactory = timerFactory;
            _sessionWatcher = sessionWatcher;
            _statisticsRecorder = statisticsRecorder;
            _createNotificationStarter = createNotificationStarter;
            _delayedSetupInvoker = new ThrottledInvoker(timerFactory);
            // Holds the session of the current handler; it starts as the invalid id and changes
            // only through a successful Setup.
            _sessionId = new SessionId {Id = Kernel32Facade.InvalidSessionId};
            _lock = new object();
        }

        private bool Setup(SessionId sessionId)
        {
            // Fails before creating anything when the session has no system configuration path,
            // leaving the current handler and session id untouched.
            if (_userFolderHelper.GetSystemConfigurationPath(sessionId.Id, out var basePath) == false)
            {
                return false;
            }

            this.LogInfo($"Watching path '{basePath}'");
            var systemConfigurationHelper = _systemConfigurationFactory.Create(basePath);
            // ExitWatcher.Start initialises the watcher.
            var fileWatcher = _fileWatcherFactory.CreateEx(basePath);
            var exitHelper = new ExitWatcher(systemConfigurationHelper, _perUserSettingsHelper, _environment, fileWatcher, _timerFactory);
            var processHandlers = _moduleHandlerFactory.Create();
            var eulaHelper = _eulaHelperFactory.Create(sessionId, _fileWatcherFactory);

            _softwareHandler = new SoftwareHandler(
                exitHelper,
                eulaHelper,
                _environment,
                processHandlers,
                _statisticsRecorder,
                _timerFactory);

            // The previous starter is disposed before its replacement is created, so the old
            // session's starter does not keep running beside the new one.
            _notificationStarter?.Dispose();
            _notificationStarter = _createNotificationStarter(eulaHelper);
            _notificationStarter.Start();

            // Recorded last, so a failed setup never changes which session the handler belongs to.
            _sessionId = sessionId;
            return true;
        }

        private void OnSessionChanged(object sender, SessionId sessionId)
        {
            this.LogInfo($"Session changed, session id: {sessionId.Id}");

            // Invalid ids are ignored, leaving any current handler running.
            if (!sessionId.Valid)
            {
                return;
            }

            SetupSoftwareHandler(sessionId);
        }

        private void SetupSoftwareHandler(SessionId sessionId)
        {
            lock (_lock)
            {
                // First valid session: set up and start, or retry later if setup fails.
                if (_softwareHandler == null)
                {
                    if (Setup(sessionId))
                    {
                        InternalStart();
                    }
                    else
                    {
                        DelaySetup();
                    }

                    return;
                }

                // A repeated event for the same session does nothing; for example, a handler for
                // session 1 ignores another event for 1, but an event for 2 stops it and sets up
                // session 2.
                if (_sessionId.Id != sessionId.Id)
                {
                    _softwareHandler.Stop(StopReason.SessionEnd);
                    if (Setup(sessionId))
                    {
                        InternalStart();
                    }
                    else
                    {
                        DelaySetup();
                    }
                }
            }
        }

        private void DelaySetup()
        {
            this.LogDebug("Delaying setup");
            // Events arriving during the delay are dropped; once re-subscribed, setup is retried
            // only on the next change event, not automatically.
            _sessionWatcher.Changed -= OnSessionChanged;
            _delayedSetupInvoker.Trigger(() => { _sessionWatcher.Changed += OnSessionChanged; }, _delayedSetupTimeout);
        }

        private void InternalStart()
        {
            _softwareHandler.Start();
        }

        public void Start()
        {
            // Nothing is set up until the session watcher raises its first change event.
            _sessionWatcher.Changed += OnSessionChanged;
        }

        public void Stop()
        {
            // Unsubscribing first keeps new session events from starting a setup while teardown
            // runs.
            _sessionWatcher.Changed -= OnSessionChanged;
            _delayedSetupInvoker.Reset();
            // Termination here, unlike the SessionEnd used when switching sessions.
            _softwareHandler?.Stop(StopReason.Termination);
            _notificationStarter?.Stop();
        }

        public void ResumeSuspend()
        {
            // Does nothing before the first successful setup.
            _softwareHandler?.ResumeSuspend();
        }

        protected override void DisposeManagedResources()
        {
            // The invoker is reset before disposal; the handler and starter may still be null if
            // no setup ever succeeded.
            _delayedSetupInvoker.Reset();
            _delayedSetupInvoker.Dispose();

            _softwareHandler?.Dispose();
            _notificationStarter?.Dispose();
        }
    }
}
