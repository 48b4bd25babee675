/*
 * Puts the static service control utilities behind an instance interface: start, stop, start or
 * restart, availability check, status query and kill, each by service name. Every method passes
 * its arguments straight through and returns the utility's result unchanged, so what the bool
 * results mean is set by the utility.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace Tobii.Service
{
    internal sealed class ServiceControlHelper : IServiceControlHelper
    {
        public bool StartService(string serviceName)
        {
            return ServiceControlUtils.StartService(serviceName);
        }

        public bool StopService(string serviceName)
        {
            return ServiceControlUtils.StopService(serviceName);
        }

        public bool StartOrRestartService(string serviceName)
        {
            return ServiceControlUtils.StartOrRestartService(serviceName);
        }

        /// <summary>
        /// The filter list of start modes goes to the availability check as given.
        /// </summary>
        public bool ServiceAvailable(string serviceName, List<ServiceStartMode> filter)
        {
            return ServiceControlUtils.ServiceAvailable(serviceName, filter);
        }

        public bool GetStatus(string serviceName, out ServiceControllerStatus status)
        {
            return ServiceControlUtils.GetStatus(serviceName, out status);
        }

        public void KillService(string serviceName)
        {
            ServiceControlUtils.KillService(serviceName);
        }
    }
}
