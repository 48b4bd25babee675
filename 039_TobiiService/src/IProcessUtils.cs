/*
 * Abstracts finding processes by name and stopping one process, waiting up to a timeout that
 * defaults to 3000 milliseconds.
 */
using System.Diagnostics;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Service
{
    internal interface IProcessUtils
    {
        Process[] GetProcessesByName(string processName);

        void StopAndWaitForShutdown(Process process, LogDelegate logInfo, LogDelegate logError, int millisecondsTimeout = 3000);
    }
}
