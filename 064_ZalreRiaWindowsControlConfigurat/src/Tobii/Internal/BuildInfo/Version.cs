using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "2";
        public const string Minor = "0";
        public const string Release = "11";
        public const string Build = "4452";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2020-11-30";
        public const string BuildTime = "12:10";
        public const string RevisionNumber = "526df3974ae2c72d2d25f1e278193f81cc3557af";
        public const string ChangeList = "526df3974ae2c72d2d25f1e278193f81cc3557af";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";

        public static string BuildNumber
        {
            get
            {
                // Joins Major, Minor and Release with dots, giving "2.0.11" for the current
                // constants; Build is not part of this value.
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}.{1}.{2}",
                    Major,
                    Minor,
                    Release);
            }
        }

        public static string AssemblyVersion => BuildNumber;

        public const string BuildName = "2.0.11.4452";

        public static string FullBuildNumber
        {
            get
            {
                // Appends Build to BuildNumber, so "2.0.11" becomes "2.0.11.4452".
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}.{1}",
                    BuildNumber,
                    Build);
            }
        }

        public static bool IsDeveloperBuild
        {
            get
            {
                // Ordinal string comparison of two constants: "4452" against "65534" gives false
                // here.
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
        public const string CopyrightRange = "2011-2014";

        public static string Copyright
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
