/*
 * Asks a process to shut down through two named events keyed by its id, and kills it if that
 * fails. Stop sets the terminate event, waits up to the timeout for the target to set the
 * is-shutting-down event, and then gives WaitForProcessShutdown the same timeout again before
 * Kill. With the default 3000 ms, a process can get about 6000 ms in total. Most failures are
 * logged rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Tech.NETCommon.Processes
{
    public sealed  class ProcessTerminator
    {
        /// <summary>
        /// Stop with the caller's log delegates in place of a logger.
        /// </summary>
        public static void StopAndWaitForShutdown(Process process, LogDelegate logInfo, LogDelegate logError, int millisecondsTimeout = 3000)
        {
            // Wraps the delegates in LogDelegateLogger so both entry points share one
            // implementation; logInfo fills two of its three slots.
            Stop(process, new LogDelegateLogger(logInfo, logError, logInfo), millisecondsTimeout);
        }

        internal static void Stop(Process process, ILogger logger, int millisecondsTimeout = 3000)
        {
            try
            {
                logger.LogInfo($"[ProcessTerminator] Creating {ProcessTerminatorHelpers.GetProcessTerminateSynchronizationEventName(process.Id)} and " +
                    $"{ProcessTerminatorHelpers.GetProcessIsShuttingDownSynchronizationEventName(process.Id)} sync events to handle" +
                    $"termination of {process.ProcessName} (Id: {process.Id})");

                // The named constructor opens the event if it exists and creates it otherwise.
                // Manual reset keeps it signaled once set, so the target still sees the signal if
                // it checks after Set.
                using (var processTerminateSynchronizationEvent = new EventWaitHandle(false, EventResetMode.ManualReset, ProcessTerminatorHelpers.GetProcessTerminateSynchronizationEventName(process.Id)))
                {
                    using (var processIsQuittingEvent = new EventWaitHandle(false, EventResetMode.ManualReset, ProcessTerminatorHelpers.GetProcessIsShuttingDownSynchronizationEventName(process.Id)))
                    {
                        logger.LogInfo($"[ProcessTerminator] Created {ProcessTerminatorHelpers.GetProcessTerminateSynchronizationEventName(process.Id)} and " +
                            $"{ProcessTerminatorHelpers.GetProcessIsShuttingDownSynchronizationEventName(process.Id)} sync events to handle" +
                            $"termination of {process.ProcessName} (Id: {process.Id})");
                        logger.LogInfo($"[ProcessTerminator] Making terminate signal for {process.ProcessName} using {ProcessTerminatorHelpers.GetProcessTerminateSynchronizationEventName(process.Id)} sync event.");

                        processTerminateSynchronizationEvent.Set();
                        // False means the target gave no acknowledgement within the timeout. The
                        // result is only logged, and shutdown continues either way.
                        var shutdownMessageSendSuccessfull = processIsQuittingEvent.WaitOne(millisecondsTimeout);
                        logger.LogInfo((string.Format("[ProcessTerminator] Process {0}({1}) did{2} act within {3} ms", process.ProcessName, process.Id, shutdownMessageSendSuccessfull ? string.Empty : " not", millisecondsTimeout)));

                        // This runs inside both using blocks, so the events stay open while this
                        // second, equally long wait runs.
                        WaitForProcessShutdown(process, logger, millisecondsTimeout);
                    }
                }
            }
            catch (InvalidOperationException e)
            {
                // Only this exception type is caught, for example when Id or ProcessName can't be
                // read. Other exceptions from the event constructors reach the caller.
                logger.LogError($"[ProcessTerminator] Failed to stop process. {e.Message}");
            }
        }

        private static void WaitForProcessShutdown(Process process, ILogger logger, int millisecondsToKill = 3000)
        {
            try
            {
                // WaitForExit returns false on timeout, which leads to a forced kill.
                if (!process.WaitForExit(millisecondsToKill))
                {
                    try
                    {
                        logger.LogInfo($"[Stop {process.ProcessName}] Process {process.Id} did not close down fast enough. Killing it.");
                        process.Kill();
                    }
                    catch (Win32Exception e)
                    {
                        logger.LogError($"[Stop {process.ProcessName}] Failed to kill process {process.Id}. {e.Message}");
                    }
                    catch (InvalidOperationException)
                    {
                        // The process ended between the timed-out wait and Kill, so this is logged
                        // as info.
                        logger.LogInfo("[ProcessTerminator] Process has already exited.");
                    }
                }
                else
                {
                    logger.LogInfo($"[ProcessTerminator] Process {process.Id} closed.");
                }
            }
            catch (Exception e)
            {
                // Exceptions from the wait are logged here instead of reaching Stop.
                logger.LogError($"[ProcessTerminator] WaitForExit for exit threw {e.Message}");
            }
        }
    }
}
