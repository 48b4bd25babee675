using System;
using System.Reflection;

namespace Tobii.Experience.Logging
{
    public interface IAssemblyVersionProvider
    {
        string GetVersion();
        string GetVersionUsedForStatistics();
    }

    public class AssemblyVersionProvider : IAssemblyVersionProvider
    {
        public virtual string GetVersion()
        {
            var version = new Version(0, 0, 0, 0);
            var assembly = Assembly.GetEntryAssembly();
            if (null != assembly)
            {
                version = assembly.GetName().Version;
            }
            return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }

        public virtual string GetVersionUsedForStatistics()
        {
            var version = new Version(0, 0, 0, 0);
            var assembly = Assembly.GetEntryAssembly();
            if (null != assembly)
            {
                version = assembly.GetName().Version;
            }

            return $"{version.Major}.{version.Minor}.{version.Build}";
        }
    }
}
