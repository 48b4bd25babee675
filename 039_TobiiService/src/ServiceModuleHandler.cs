using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Service
{
    internal sealed class ServiceModuleHandler : ModuleHandlerBase, IServiceModuleHandler
    {
        private readonly string _serviceName;
        private readonly bool _supportPauseResume;
        private readonly IServiceControlHelper _serviceControlHelper;

        public ServiceModuleHandler(string serviceName, bool supportPauseResume, IServiceControlHelper serviceControlHelper)
        {
            _serviceName = serviceName;
            _supportPauseResume = supportPauseResume;
            _serviceControlHelper = serviceControlHelper;
        }

        /// <summary>
        /// StartPending counts as running, so a service that is still coming up is not started a
        /// second time. A failed status read counts as not running.
        /// </summary>
        public bool Running => IsRunning();

        protected override void OnSystemStart(StartCondition startCondition)
        {
            _serviceControlHelper.StartService(_serviceName);
        }

        /* Stopping a service might take a long time if the service owns safely opened devices that
        * need to be closed in a specific order and a second process also has devices opened that
        * are dependent on the first service devices. Stopping the second process through SCM to
        * allow for the controllers device to be closed cleanly is possible but will also take a
        * long time to complete and will stall the main service thread while waiting.
        * We should only stop services on shutdown because of the complete dependency chain, we need
        * to close everything that depends on everyone else. Async close with timeout is preffereable.
        */
        protected override Task OnExitFlag()
        {
            // Runs on the thread pool so a slow stop does not block the caller. Any timeout is
            // left to whoever awaits the task.
            return Task.Run(() => _serviceControlHelper.StopService(_serviceName));
        }

        protected override void OnPauseResume()
        {
            // Handlers created without pause/resume support only log on resume.
            if (!_supportPauseResume)
            {
                this.LogDebug($"Pause resume not performed for service {_serviceName}");
                return;
            }

            // When the plain start or restart succeeds, the kill-and-wait path below is skipped.
            if (_serviceControlHelper.StartOrRestartService(_serviceName))
            {
                return;
            }

            /* This is ugly and a result of the inconsistent state we have in device service.
                * Normally the service we send stop to exits instant, but in the case of device service it will
                * need up to one second to complete due to engine communication thread exit. (at least when device is already initilized).
                *
                * If we send a start message while stop is still pending the service will stay stopped.
                * If we try to stop the service after one of our child processes are already trying to initalize token device
                * we might have stop stuck in RPC startup for twice the waiting duration, cause IpcClient uses double the reconnect time when RPC do not respond.
                *
                * The best thing for us then is to attempt to kill the local device service instead of letting it exit,
                * and still attempt the local restart handler.
                * */
            _serviceControlHelper.KillService(_serviceName);

            // Only the Automatic start mode counts as available while waiting after the kill.
            var startModes = new List<ServiceStartMode> {ServiceStartMode.Automatic};
            const int ServiceRestartAttempts = 5;

            /* as KillService might trigger a restart to this service our restart parameters will be off,
               giving us a period of time where the startmode is not running or automatic. This is normally
               not a problem for us when deploying the software, but since we kill it on suspend it will be.
               Note that the default startup mode on Tobii service on windows boot is delayed. */
            for (var attempt = 0; attempt < ServiceRestartAttempts; attempt++)
            {
                // Polls at most 5 times with 500 ms between tries, about 2.5 s in all. When every
                // try fails, the loop still falls through to the start call.
                if (_serviceControlHelper.ServiceAvailable(_serviceName, startModes))
                {
                    this.LogInfo($"Service {_serviceName} available");
                    break;
                }

                this.LogInfo($"Service {_serviceName} not available retrying");
                Thread.Sleep(TimeSpan.FromMilliseconds(500));
            }

            // This is reached whether or not availability was confirmed.
            _serviceControlHelper.StartService(_serviceName);
        }

        private bool IsRunning()
        {
            return _serviceControlHelper.GetStatus(_serviceName, out var status) &&
                   (status == ServiceControllerStatus.Running ||
                    status == ServiceControllerStatus.StartPending);
        }
    }
}
