/*
 * Builds the statistics library's UsageStatistics for an application, tagged with the three-part
 * entry assembly version and logging through StatisticsLogger. The database folder is chosen
 * first. An explicit path wins; otherwise the default path object's DatabasePath is used. The
 * chosen folder is created if it is missing before the instance is made.
 */
using System.IO;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Statistics;

namespace Tobii.Experience.Logging.Statistics
{
    public interface IUsageStatisticsFactory
    {
        IUsageStatistics CreateUsageStatisticsForApplication(
            string applicationName,
            IStatisticsDatabasePath defaultDatabasePath,
            bool encrypted = true,
            string path = "");
    }

    public class UsageStatisticsFactory : IUsageStatisticsFactory
    {
        private readonly IAssemblyVersionProvider _versionProvider;

        public UsageStatisticsFactory(IAssemblyVersionProvider versionProvider)
        {
            _versionProvider = versionProvider;
        }

        public IUsageStatistics CreateUsageStatisticsForApplication(
            string applicationName,
            IStatisticsDatabasePath defaultDatabasePath,
            bool encrypted = true,
            string path = "")
        {
            var versionString = _versionProvider.GetVersionUsedForStatistics();

            // Null and empty both count as unset. An empty path with a default whose DatabasePath
            // is X uses X, while a non-empty path ignores the default.
            if (string.IsNullOrEmpty(path) && defaultDatabasePath != null)
            {
                path = defaultDatabasePath.DatabasePath;
            }

            // If both paths are empty or null, no folder is created and that value goes to
            // UsageStatistics as it is.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            this.LogDebug(
                string.Format(
                    "Instantiating new statistics instance with application name {0}, versionString {1}, encryption={2} path={3}",
                    applicationName,
                    versionString,
                    encrypted,
                    path ?? ""));

            return new UsageStatistics(applicationName, versionString, new StatisticsLogger(), encrypted, path);
        }
    }
}
