using System.Collections.Generic;

namespace Tobii.Service
{
    /// <summary>
    /// Factory for OS/platform specific Service handler
    /// </summary>
    internal interface IModuleHandlerFactory
    {
        /// <summary>
        /// Creates a list of services.
        /// </summary>
        /// <returns>List of services</returns>
        List<IModuleHandler> Create();
    }
}
