using System;

namespace Tobii.Tech.NETCommon.Logging
{
    /// <summary>
    /// For version tracking in statistics and in general.
    /// </summary>
    public interface IAssemblyVersionProvider
    {
        /// <returns>Version in the format X.X.X.X with each X being an integer.</returns>
        string GetVersion();

        /// <returns>Version in the format X.X.X with each X being an integer.</returns>
        string GetVersionUsedForStatistics();
    }
}
