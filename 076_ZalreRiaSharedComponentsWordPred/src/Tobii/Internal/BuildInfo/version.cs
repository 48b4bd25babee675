namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;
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

        /// <summary>
        /// A separate literal that is not built from the parts above.
        /// </summary>
        public const string BuildName = "2.0.10.3663";

        public static string BuildNumber
        {
            get
            {
                // The invariant culture keeps the format independent of the locale; with the
                // constants here the result is "2.0.10".
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
            }
        }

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
                // With the constants here the result is "2.0.10.3663".
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
            }
        }

        public static bool IsDeveloperBuild
        {
            get
            {
                // An ordinal string comparison; with the constants here Build differs, so the
                // result is false.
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
        public const string Company = "Example Company";
        public const string CopyrightRange = "2010-2013";

        public static string Copyright
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
