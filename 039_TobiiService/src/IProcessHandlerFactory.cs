/*
 * Defines an internal factory contract that produces process handlers in one call.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Service
{
    internal interface IProcessHandlerFactory
    {
        /// <summary>
        /// Builds and returns the handlers as a list.
        /// </summary>
        List<IProcessHandler> Create();
    }
}
