/*
 * Provides build identification as constants and builds version strings from them using the
 * invariant culture, so the output never depends on the user's locale.
 */
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    // ReSharper disable InconsistentNaming
    internal static class VersionInfo
    {
        public const string Major = "2";
        public const string Minor = "0";
        public const string Release = "10";
        public const string Build = "3663";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2021-02-26";
        public const string BuildTime = "10:38";
        public const string RevisionNumber = "ace1f35253c6345e35b09b7d62f1399d8b2c933e";
        public const string ChangeList = "ace1f35253c6345e35b09b7d62f1399d8b2c933e";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "2.0.10.3663";
        /// <summary>
        /// Joins Major, Minor and Release with dots: "2", "0" and "10" give 2.0.10. AssemblyVersion
        /// and Version both return this same value.
        /// </summary>
        public static string BuildNumber { get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); } }
        public static string AssemblyVersion { get { return BuildNumber; } }
        /// <summary>
        /// Appends Build to BuildNumber, giving 2.0.10.3663.
        /// </summary>
        public static string FullBuildNumber { get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); } }
        /// <summary>
        /// True only when Build equals DeveloperBuildRevision; with the values here, 3663 against
        /// 65534, it is false.
        /// </summary>
        public static bool IsDeveloperBuild { get { return Build.Equals(DeveloperBuildRevision); } }
        public static string Version { get { return BuildNumber; } }
    }

    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";
        public static string Copyright { get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); } }
    }
    // ReSharper restore InconsistentNaming
}
