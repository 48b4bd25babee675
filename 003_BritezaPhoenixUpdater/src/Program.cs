/*
 * Entry point of the Windows service process: it writes a separator line and the entry assembly's
 * version to the trace log, then hands an updater service to the service control manager.
 */
using System.Reflection;
using System.ServiceProcess;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Logging;
using Briteza.Phoenix.Updater.Service;

namespace Briteza.Phoenix.Updater
{
    public static class Program
    {
        private const string ClassId = nameof(Program);

        public static void Main()
        {
            var log = new TraceLog();
            log.InfoCallerData(ClassId, $"\n{string.Empty.PadLeft(80, '=')}");
            log.InfoCallerData(ClassId, $"Version: [{Assembly.GetEntryAssembly().GetName().Version}]");

            var updaterService = new UpdaterService(log)
            {
                ServiceName = "Briteza.ComputerControl.Updater"
            };

            // Blocks until the service stops.
            ServiceBase.Run(updaterService);
        }
    }
}
