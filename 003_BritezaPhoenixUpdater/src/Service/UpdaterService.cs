/*
 * Hosts the update engine as a Windows service and defines its installer. On start it logs the
 * resolved paths and settings and checks the installation validator. If the validator passes, it
 * starts a repeating timer that triggers an update check every poll interval, and also runs one
 * check at once, each on the thread pool. Stop, shutdown and logon/logoff only log, warning when
 * the engine reports an update still running.
 */
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Timers;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Engine;
using Briteza.Phoenix.Updater.Models.Validators;
using Briteza.Phoenix.Updater.Utilities;

namespace Briteza.Phoenix.Updater.Service
{
    public class UpdaterService : ServiceBase
    {
#region Private methods and fields
        private const string ClassId = nameof(UpdaterService);

        private readonly ILog _log;
        private readonly IUpdater _updater;
        private readonly IValidator _validator;

        private Timer _timer;
#endregion

        /// <summary>
        /// Used by Program; the internal overload lets a different validator be supplied.
        /// </summary>
        public UpdaterService(ILog log) : this(log, new Validator())
        { }

        internal UpdaterService(ILog log, IValidator validator)
        {
            // The capability flags must be set before the service starts, because ServiceBase
            // rejects changes to them once it is running.
            InitializeComponent();

            _log = log;
            _validator = validator;
            _updater = new Engine.Updater(_log);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Reading Paths, RegistryKeys and AppSettings here runs their static constructors,
                // so a failure in them surfaces inside this try and is logged before the rethrow.
                LogData();

                if (!_validator.IsValid)
                {
                    _log.WarnCallerData(ClassId, "Product is not properly installed!");
                    // No timer is created on this path, so this service instance runs no update
                    // checks.
                    Stop();
                    return;
                }

                // Comes from app settings and is 3,600,000 ms (60 minutes) when unset; a zero or
                // negative value is rejected by the timer's Interval setter and ends up in the
                // catch below.
                var pollInterval = AppSettings.PollIntervalMs;

                _timer = new Timer
                {
                    Interval = pollInterval
                };

                // System.Timers.Timer repeats by default and raises Elapsed on a thread-pool
                // thread.
                _timer.Elapsed += OnTimer;
                _timer.Start();
                _log.InfoCallerData(ClassId, $"Service started. Poll interval=[{pollInterval}].");

                // Runs the first check immediately instead of waiting a whole poll interval.
                Task.Run(_updater.CheckForUpdate);
            }
            catch (Exception exception)
            {
                _log.ErrorCallerData(ClassId, "Exception occurred on startup.", exception);
                // Rethrowing makes the service fail to start.
                throw;
            }
        }

        protected override void OnStop()
        {
            _log.InfoCallerData(ClassId, "Service is being stopped.");

            // Only logs; the stop is not delayed for an update in progress.
            if (_updater.IsUpdating)
                _log.WarnCallerData(ClassId, "Update still in progress while service is being stopped.");

            base.OnStop();
        }

        protected override void Dispose(bool disposing)
        {
            // Null when OnStart returned before creating it or never ran.
            _timer?.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnShutdown()
        {
            _log.InfoCallerData(ClassId, "Computer is shutting down.");

            if (_updater.IsUpdating)
                _log.WarnCallerData(ClassId, "Update is still in progress during shutdown!");

            base.OnShutdown();
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            // Only logon and logoff are logged; other session changes go straight to the base
            // class.
            if (changeDescription.Reason == SessionChangeReason.SessionLogon ||
                changeDescription.Reason == SessionChangeReason.SessionLogoff)
            {
                _log.InfoCallerData(ClassId, $"Session change detected, reason: [{changeDescription.Reason}].");

                if (_updater.IsUpdating)
                    _log.WarnCallerData(ClassId, "Update is still in progress during session change!");
            }

            base.OnSessionChange(changeDescription);
        }

        protected override void OnCustomCommand(int command)
        {
            _log.DebugCallerData(ClassId, $"Command=[{command}]");

            // Commands run synchronously on the control-manager callback thread, unlike
            // timer-driven checks; 201 updates the application, 202 the launcher, 255 stops, and
            // any other number is only logged.
            if (command == 201)
            {
                _updater.UpdateApplication(false);
            }
            else if (command == 202)
            {
                _updater.UpdateLauncher(false);
            }
            else if (command == 255)
            {
                Stop();
            }
        }

        private void InitializeComponent()
        {
            ServiceName = "Briteza.ComputerControl.Updater";
            CanStop = true;
            CanShutdown = true;
            CanHandleSessionChangeEvent = true;
        }

        /// <summary>
        /// The check is queued to the thread pool so the timer thread is released at once.
        /// </summary>
        private void OnTimer(object sender, ElapsedEventArgs e)
        {
            _log.TraceCallerData(ClassId);
            Task.Run(() => _updater.CheckForUpdate());
        }

        private void LogData()
        {
            _log.DebugCallerData(ClassId, $"ApplicationPath={Paths.ApplicationPath}");
            _log.DebugCallerData(ClassId, $"LauncherPath={Paths.LauncherPath}");
            _log.DebugCallerData(ClassId, $"UpdaterPath={Paths.UpdaterPath}");
            _log.DebugCallerData(ClassId, $"DownloadFolderPath={Paths.DownloadFolderPath}");
            _log.DebugCallerData(ClassId, $"ApplicationFolderPath={Paths.ApplicationFolderPath}");
            _log.DebugCallerData(ClassId, $"ServerUrl={RegistryKeys.ServerUrl}");
            _log.DebugCallerData(ClassId, $"ProductType={AppSettings.ProductType}");
            _log.DebugCallerData(ClassId, $"PollIntervalMs={AppSettings.PollIntervalMs}");
            _log.DebugCallerData(ClassId, $"IgnoreLocalBuild={AppSettings.IgnoreLocalBuild}");
        }
    }

    /// <summary>
    /// RunInstaller lets installation tools discover this class. The service name must match the
    /// one set in Program and InitializeComponent so that the installed entry and the running
    /// service are the same; it runs as LocalSystem with delayed automatic start.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class UpdaterServiceInstaller : Installer
    {
        private ServiceProcessInstaller _serviceProcessInstaller;
        private ServiceInstaller _serviceInstaller;

        public UpdaterServiceInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            _serviceProcessInstaller?.Dispose();
            _serviceInstaller?.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _serviceProcessInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstaller();

            // _serviceProcessInstaller
            _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            _serviceProcessInstaller.Password = null;
            _serviceProcessInstaller.Username = null;

            // _serviceInstaller
            _serviceInstaller.Description = "Tobii Peltemex Computer Control Updater Service";
            _serviceInstaller.DisplayName = "Tobii Peltemex Computer Control Updater Service";
            _serviceInstaller.ServiceName = "Briteza.ComputerControl.Updater";
            _serviceInstaller.StartType = ServiceStartMode.Automatic;
            _serviceInstaller.DelayedAutoStart = true;

            // UpdaterServiceInstaller
            Installers.AddRange(new Installer[]
            {
                _serviceProcessInstaller,
                _serviceInstaller
            });
        }
    }
}
