namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;

    internal static class VersionInfo
    {
        public const string Major = "1";
        public const string Minor = "8";
        public const string Release = "504";
        public const string Build = "0";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-03-15";
        public const string BuildTime = "15:41";
        public const string RevisionNumber = "822ff6799c6b6fc372a58ee7664f3536c03954f0";
        public const string ChangeList = "822ff6799c6b6fc372a58ee7664f3536c03954f0";
        public const string Platform = "Win32";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "1.8.504";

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
            // True only when DeveloperBuildRevision is exactly the string "0"; with the constant
            // as given here, it is false.
            get { return "0".Equals(DeveloperBuildRevision); }
        }

        public static string Version
        {
            get { return BuildNumber; }
        }
    }
}
