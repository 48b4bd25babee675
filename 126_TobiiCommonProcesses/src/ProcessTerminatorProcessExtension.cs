/*
 * Builds the Global\ event names shared by a terminator and its target, and signals a per-name
 * termination request. The first two names are keyed by process id and used by Stop. The third is
 * keyed by process name and is only opened here, never created.
 */
using System;
using System.Security.AccessControl;
using System.Threading;

namespace Tobii.Tech.NETCommon.Processes
{
    public sealed class ProcessTerminatorHelpers
    {
        public static string GetProcessTerminateSynchronizationEventName(int processId)
        {
            return $@"Global\StartTerminate_{processId}";
        }

        public static string GetProcessIsShuttingDownSynchronizationEventName(int processId)
        {
            return $@"Global\{processId}_IsShuttingDown";
        }

        public static string GetRequestProcessTerminationEventName(string processName)
        {
            return $@"Global\RequestTerminate_{processName}";
        }
    }

    public sealed class ProcessTerminatorSignaller
    {
        /// <summary>
        /// Does nothing if no process has created the event.
        /// </summary>
        public static void RequestTerminationFor(string processName, Action<string> logInfo)
        {
            var killProcessesEventName = ProcessTerminatorHelpers.GetRequestProcessTerminationEventName(processName);
            // TryOpenExisting gives false when no such event exists, so nothing is set. Modify is
            // requested because Set needs it.
            if (EventWaitHandle.TryOpenExisting(killProcessesEventName, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, out var killProcessesHandle))
            using (killProcessesHandle)
            {
                logInfo($"[ProcessTerminatorSignaller] Signaling to stop {processName} processes to {killProcessesEventName} handle.");
                killProcessesHandle.Set();
            }
        }
    }
}
