using System.Threading.Tasks;

namespace Tobii.Service
{
    /// <summary>
    /// Disabled means the service was re-enabled by the watcher, so the plugin should reinitialise
    /// its devices.
    /// </summary>
    public enum StartCondition
    {
        /// <summary>
        /// Service is started because it is enabled.
        /// </summary>
        Enabled,

        /// <summary>
        /// Service is started because it has been re-enabled from the service watcher.
        /// </summary>
        Disabled
    }

    public enum StartReason
    {
        /// <summary>
        /// The service was started because the system booted.
        /// </summary>
        SystemStart
    }

    /// <summary>
    /// Plugins can use the reason to tell a temporary stop, which is restarted, from termination,
    /// which lasts until reboot.
    /// </summary>
    public enum StopReason
    {
        /// <summary>
        /// The service has been stopped because of either a session switch (logout) or a system shutdown.
        /// The service will be re-started on Start().
        /// </summary>
        SessionEnd,

        /// <summary>
        /// The service has been stopped because of an exit flag.
        /// The service will be re-started on Start().
        /// </summary>
        ExitFlag,

        /// <summary>
        /// The service has been stopped because of termination, i.e. the tobii service should not run anymore until the next reboot.
        /// </summary>
        Termination,

        /// <summary>
        /// The service has been stopped because tobii.eula.dll has not been yet accepted.
        /// The plugins must not be loaded until eula has been accepted even if the user is not waiting for it.
        /// </summary>
        BeforeEulaAccepted,

        /// <summary>
        /// The service has been stopped because the system has been disabled.
        /// The service may be restarted.
        /// The plugins are supposed to shut down all system devices.
        /// </summary>
        SystemDisabled
    }

    /// <summary>
    /// Encapsulates the start type for a service started by tobii.service
    /// </summary>
    public interface IModuleHandler
    {
        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="reason">
        /// Defines the reason of the service start. As of now only StartReason.SystemStart is sent for all plugins.
        /// </param>
        /// <param name="startCondition">
        /// If startCondition is StartCondition.Disabled the plugin should retry to initialize the device connected to the system.
        /// </param>
        void Start(StartReason reason, StartCondition startCondition);

        /// <summary>
        /// Stops the service and awaits for the process of stopping the service.
        /// </summary>
        /// <param name="reason">The reason for why the service is stopped.</param>
        Task StopAsync(StopReason reason);

        /// <summary>
        /// Resumes the plugin from suspended mode.
        /// </summary>
        void ResumeSuspend();
    }
}
