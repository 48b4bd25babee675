/*
 * Holds build metadata constants and derives version strings from them with invariant culture.
 * BuildNumber joins major, minor and release, and AssemblyVersion and Version return it unchanged.
 */
using System;
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "2";
        public const string Minor = "8";
        public const string Release = "0";
        public const string Build = "4328";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-04-05";
        public const string BuildTime = "15:57";
        public const string RevisionNumber = "a7cb3e50c90eb61a8e1e79da928c186ac212fa84";
        public const string ChangeList = "a7cb3e50c90eb61a8e1e79da928c186ac212fa84";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "2.8.0.4328";

        public static string BuildNumber => string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);

        public static string AssemblyVersion => BuildNumber;

        /// <summary>
        /// Appends the build constant; with the values here, 2.8.0 and 4328 give 2.8.0.4328,
        /// matching BuildName.
        /// </summary>
        public static string FullBuildNumber => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);

        /// <summary>
        /// A plain string comparison, so with Build 4328 and the marker 65534 this is false.
        /// </summary>
        public static bool IsDeveloperBuild => Build.Equals(DeveloperBuildRevision);

        public static string Version => BuildNumber;
    }
}
