/*
 * Creates process runners behind an interface, giving each new runner the start arguments, the
 * global mutex id and the info, error and debug log delegates.
 */
using System;
using Tobii.Tech.NETCommon.Processes;

#pragma warning disable CA2000 // will be consumed by caller, and thus disposed elsewhere.

namespace Tobii.Service
{
    internal class ProcessRunnerFactory : IProcessRunnerFactory
    {
        public IProcessRunner Create(ProcessRunnerArgs startArgs, Guid globalMutex, LogDelegate logInfo, LogDelegate logError,
                                     LogDelegate logDebug)
        {
            return new ProcessRunner(startArgs, globalMutex, logInfo, logError, logDebug);
        }
    }
}

#pragma warning restore CA2000
