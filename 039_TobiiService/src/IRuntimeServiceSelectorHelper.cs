using System.Collections.Generic;

namespace Tobii.Service
{
    /// <summary>
    /// Decides on the host which plugins should run there.
    /// </summary>
    internal interface IRuntimeServiceSelectorHelper
    {
        /// <summary>
        /// Returns a platform specific list of plugins that should be running on the host.
        /// </summary>
        /// <returns>A list of plugins that should be running on the host</returns>
        List<string> Select();
    }
}
