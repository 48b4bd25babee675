/*
 * Configures usage statistics and decides whether they may be recorded, based on two licence
 * version strings read from the registry. Init builds the statistics configuration and assigns a
 * new UsageStatistics object to the recorder. Recording and immediate submission are turned on
 * only when the two versions match; the other methods supply that decision and the
 * developer-session flag.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine;
using Tobii.EyeX.Troubleshoot.Utils;

namespace Tobii.EyeX.Troubleshoot.Statistics
{
    public static class StatisticsHelper
    {
        /// <summary>
        /// Recording and immediate submission happen only when the installed and acknowledged
        /// licence versions match. Otherwise the recording level is None.
        /// </summary>
        public static void Init(IStatisticRecorder statisticRecorder, String applicationName)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // Major, minor and build are concatenated without separators and parsed as an int, so
            // version 1.12.3 becomes 1123.
            var iStatisticsViersion = String.Format("{0}{1}{2}", version.Major, version.Minor, version.Build);
            Tobii.Statistics.Client.Engine.Configuration config = new Tobii.Statistics.Client.Engine.Configuration();
            // Sessions go to the temp directory when the program runs from a path containing a
            // stage folder, or on a machine in the fixed domain.
            config.DeveloperSessionToTempDir = !IsDeployed() || IsTobiiComputer();
            var shouldRecord = InstalledAndAcknowledgedEulaMatches();
            config.RecordingLevel = shouldRecord ? Level.TobiiUsage : Level.None; // only on the installed and acknowledged version of EULA
            config.SubmissionPolicy = shouldRecord ? SubmissionPolicy.RightHereRightNow : SubmissionPolicy.ThisSessionOnDispose;
            statisticRecorder.Statistics = UsageStatistics.Create(applicationName, int.Parse(iStatisticsViersion), "", new StatisticsLogger(), config);
        }

        public static Boolean InstalledAndAcknowledgedEulaMatches()
        {
            var installedEulaVersion = RegistryHelper.GetInstalledEulaVersion();
            var acknowledgedEulaVersion = RegistryHelper.GetAcknowledgedEulaVersion();
            // Null or empty on either side means no match. Otherwise the comparison is ordinal and
            // case-sensitive, so "1.0" and "1.0 " differ.
            if (String.IsNullOrEmpty(installedEulaVersion) || String.IsNullOrEmpty(acknowledgedEulaVersion))
            {
                return false;
            }
            if (installedEulaVersion != acknowledgedEulaVersion)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Production is never deployed from Stage
        /// </summary>
        /// <returns></returns>
        private static bool IsDeployed()
        {
            // The current directory is lowercased before the search, so C:\Build\Stage\App counts
            // as not deployed.
            return !Directory.GetCurrentDirectory().ToLower().Contains("\\stage\\");
        }
        private static bool IsTobiiComputer()
        {
            return IPGlobalProperties.GetIPGlobalProperties().DomainName.Equals("internal.example", StringComparison.OrdinalIgnoreCase);
        }
    }
}
