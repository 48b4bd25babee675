/*
 * Forwards process lookup by name and stop-and-wait shutdown to Process and ProcessTerminator,
 * behind an instance interface.
 */
using System.Diagnostics;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Service
{
    internal class ProcessUtils : IProcessUtils
    {
        public Process[] GetProcessesByName(string processName)
        {
            return Process.GetProcessesByName(processName);
        }

        /// <summary>
        /// When callers omit the timeout it is 10000 ms, which is ten seconds.
        /// </summary>
        public void StopAndWaitForShutdown(Process process, LogDelegate logInfo, LogDelegate logError, int millisecondsTimeout = 10000)
        {
            ProcessTerminator.StopAndWaitForShutdown(process, logInfo, logError, millisecondsTimeout);
        }
    }
}
