using System.IO;
using Tobii.Statistics;

namespace Tobii.Tech.NETCommon.Logging.Statistics
{
    /// <summary>
    /// Centralized gateway provides a way to create UsageStatistics instances and to initialize them with
    /// a customized version string for your application.
    /// 
    /// <para>
    /// We do this centrally to be able to update the required version number when rolling out a new
    /// version - otherwise we would have to maintain the version string in any application that
    /// consumes a product's client proxy. The version is obtained from the assembly version of the
    /// entry assembly (usually the application executable, unless some windows service or something
    /// was implemented in the client proxy, which would connect to a service).
    /// </para>
    /// </summary>
    public class UsageStatisticsFactory : IUsageStatisticsFactory
    {
        private readonly IAssemblyVersionProvider _versionProvider;

        public UsageStatisticsFactory(IAssemblyVersionProvider versionProvider)
        {
            _versionProvider = versionProvider;
        }

        public IUsageStatistics CreateUsageStatisticsForApplication(string applicationName, IStatisticsDatabasePath defaultDatabasePath, bool encrypted = true, string path = "")
        {
            // The statistics version has three parts, so builds that differ only in revision are
            // reported under the same version.
            var version = _versionProvider.GetVersionUsedForStatistics();
            // An explicit path takes precedence, and the default is used only when the path is
            // null or empty.
            if (string.IsNullOrEmpty(path) && defaultDatabasePath != null)
            {
                path = defaultDatabasePath.DatabasePath;
            }

            // The directory is created before UsageStatistics is constructed, so the database can
            // be opened there. An empty path is left empty and not created.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            
            this.LogDebug($"Instantiating new statistics instance with application name {applicationName}, versionString {version}, encryption={encrypted} path={path ?? ""}");

            return new UsageStatistics(applicationName, version, new StatisticsLogger(), encrypted, path);
        }
    }
}
