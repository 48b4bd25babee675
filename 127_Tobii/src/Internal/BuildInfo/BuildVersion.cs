namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "1";
        public const string Minor = "4";
        public const string Release = "3";
        public const string Build = "274";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2016-07-06";
        public const string BuildTime = "17:46";
        public const string RevisionNumber = "12ca4d3ea1ef5171b97961b641568830ebf4e1dd";
        public const string ChangeList = "12ca4d3ea1ef5171b97961b641568830ebf4e1dd";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "1.4.3.274";

        /// <summary>
        /// Joins Major, Minor and Release with dots under the invariant culture, giving "1.4.3";
        /// Build is not included.
        /// </summary>
        public static string BuildNumber
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}.{2}",
                                     Major, Minor, Release);
            }
        }

        /// <summary>
        /// Same text as BuildNumber, so the assembly version carries no Build part.
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                return BuildNumber;
            }
        }

        public static string FullBuildNumber
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}",
                                     BuildNumber, Build);
            }
        }

        /// <summary>
        /// Ordinal string comparison of Build with DeveloperBuildRevision; "274" against "65534"
        /// gives false.
        /// </summary>
        public static bool IsDeveloperBuild
        {
            get
            {
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        public static string Version
        {
            get
            {
                return BuildNumber;
            }
        }
    
    }

    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";

        public static string Copyright
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                     "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
