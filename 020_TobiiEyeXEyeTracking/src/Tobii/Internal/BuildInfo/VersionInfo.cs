namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;

    static class VersionInfo
    {
        public const string Major = "1";
        public const string Minor = "19";
        public const string Release = "0";
        public const string Build = "8005";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-04-06";
        public const string BuildTime = "10:19";
        public const string RevisionNumber = "4a33c039021c71f6d78582a4a7edef22c12a5231";
        public const string ChangeList = "4a33c039021c71f6d78582a4a7edef22c12a5231";
        public const string Platform = "Win32";
        public const string Configuration = "Release";

        // If we are building on a development machine, Build will be set to this revision number
        public const string DeveloperBuildRevision = "65534";

        /// <summary>
        /// BuildName is a separate literal, not computed from the parts, so it has to be edited
        /// together with them.
        /// </summary>
        public const string BuildName = "1.19.0.8005";
        public static string BuildNumber => string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
        public static string AssemblyVersion => BuildNumber;
        public static string FullBuildNumber => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
        /// <summary>
        /// string.Equals is an ordinal comparison, so this is true only when Build matches
        /// DeveloperBuildRevision exactly.
        /// </summary>
        public static bool IsDeveloperBuild => Build.Equals(DeveloperBuildRevision);

        public static string Version => BuildNumber;
    }

    static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";
        public static string Copyright => string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
    }
}
