using System.Collections.Generic;
using System.ServiceProcess;

namespace Tobii.Service
{
    /// <summary>
    /// Contains the state of the system.
    /// </summary>
    internal interface IServiceControlHelper
    {
        /// <summary>
        /// Start a service by name
        /// </summary>
        /// <param name="serviceName">Name of the service</param>
        /// <returns>True if service was started successfully</returns>
        bool StartService(string serviceName);

        /// <summary>
        /// Stop a service by name
        /// </summary>
        /// <param name="serviceName">Name of the service</param>
        /// <returns>True if service was stopped successfully</returns>
        bool StopService(string serviceName);

        /// <summary>
        /// Start or restart a service by name, restart if already running
        /// </summary>
        /// <param name="serviceName">Name of the service</param>
        /// <returns>True if service was started successfully</returns>
        bool StartOrRestartService(string serviceName);

        /// <summary>
        /// Check that a service if of not disabled or manual
        /// </summary>
        /// <param name="serviceName">Name of service</param>
        /// <param name="filter">list of allowed start types</param>
        bool ServiceAvailable(string serviceName, List<ServiceStartMode> filter);

        /// <summary>
        /// Get the status of a certain service
        /// </summary>
        /// <param name="serviceName">Name of service</param>
        /// <param name="status">Output parameter</param>
        bool GetStatus(string serviceName, out ServiceControllerStatus status);

        /// <summary>
        /// Stops the service using taskkill with force option
        /// </summary>
        /// <param name="serviceName">Name of the service</param>
        void KillService(string serviceName);
    }
}
