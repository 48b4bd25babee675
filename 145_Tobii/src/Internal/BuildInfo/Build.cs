using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "1";
        public const string Minor = "1";
        public const string Release = "7";
        public const string Build = "911";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2020-10-14";
        public const string BuildTime = "15:40";
        public const string RevisionNumber = "df1c908a9fdff920b881b75a65c389133efd9576";
        public const string ChangeList = "df1c908a9fdff920b881b75a65c389133efd9576";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "1.1.7.911";

        public static string BuildNumber
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion
        {
            get { return BuildNumber; }
        }

        public static string FullBuildNumber
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        public static bool IsDeveloperBuild
        {
            // This is an ordinal string comparison, so with Build "911" against "65534" the result
            // is false.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        public static string Version
        {
            get { return BuildNumber; }
        }
    }

    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2011-2014";

        public static string Copyright
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
        }
    }
}
