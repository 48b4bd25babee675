using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Service
{
    /// <summary>
    /// Service control through the service control manager. Every call reports failure (no such
    /// service, no access, a timeout) as false instead of throwing.
    /// </summary>
    internal static class ServiceControlUtils
    {
        private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);

        public static bool StartService(string serviceName)
        {
            return Control(serviceName, service =>
            {
                if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
                {
                    service.Start();
                }
                service.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
            });
        }

        public static bool StopService(string serviceName)
        {
            return Control(serviceName, service =>
            {
                if (service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.StopPending)
                {
                    service.Stop();
                }
                service.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
            });
        }

        public static bool StartOrRestartService(string serviceName)
        {
            return Control(serviceName, service =>
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
                }
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
            });
        }

        public static bool ServiceAvailable(string serviceName, List<ServiceStartMode> filter)
        {
            var startMode = ServiceStartMode.Disabled;
            return Control(serviceName, service => startMode = service.StartType) && filter.Contains(startMode);
        }

        public static bool GetStatus(string serviceName, out ServiceControllerStatus status)
        {
            var read = default(ServiceControllerStatus);
            var result = Control(serviceName, service => read = service.Status);
            status = read;
            return result;
        }

        /// <summary>
        /// Ends the service's process with taskkill /F, found by the service's name.
        /// </summary>
        public static void KillService(string serviceName)
        {
            Control(serviceName, service =>
            {
                var startInfo = new ProcessStartInfo("taskkill", $"/F /FI \"SERVICES eq {service.ServiceName}\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var taskkill = Process.Start(startInfo))
                {
                    taskkill.WaitForExit();
                }
            });
        }

        private static bool Control(string serviceName, Action<ServiceController> action)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    action(service);
                }
                return true;
            }
            catch (Exception e)
            {
                LoggingService.LogInfo(typeof(ServiceControlUtils), $"Service {serviceName}: {e.Message}");
                return false;
            }
        }
    }
}
