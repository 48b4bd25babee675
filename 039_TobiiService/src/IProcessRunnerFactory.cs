/*
 * Creates process runners from start arguments, a global mutex id and three logging delegates.
 */
using System;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Service
{
    internal interface IProcessRunnerFactory
    {
        IProcessRunner Create(ProcessRunnerArgs startArgs, Guid globalMutex, LogDelegate logInfo, LogDelegate logError, LogDelegate logDebug);
    }
}
