using System;
using System.Reflection;

namespace Tobii.Tech.NETCommon.Logging
{
    /// <summary>
    /// Provides standard version numbers stemming from the assembly.
    /// </summary>
    public class AssemblyVersionProvider : IAssemblyVersionProvider
    {
        /// <returns>Version in the format X.X.X.X with each X being an integer.</returns>
        public virtual string GetVersion()
        {
            var version = new Version(0, 0, 0, 0);
            var assembly = Assembly.GetEntryAssembly();

            if (assembly != null)
            {
                version = assembly.GetName().Version;
            }

            return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }

        /// <returns>Version in the format X.X.X with each X being an integer.</returns>
        public virtual string GetVersionUsedForStatistics()
        {
            var version = new Version(0, 0, 0, 0);
            var assembly = Assembly.GetEntryAssembly();

            if (assembly != null)
            {
                version = assembly.GetName().Version;
            }

            return $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }
}
