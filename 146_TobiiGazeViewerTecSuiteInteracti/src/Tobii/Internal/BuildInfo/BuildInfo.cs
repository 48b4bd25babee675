// ReSharper disable CheckNamespace

namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;

    internal static class VersionInfo
    {

        // The Major part of the version number.
        public const string Major = "1";

        // The Minor part of the version number.
        public const string Minor = "1";

        // The Release part of the version number.
        public const string Release = "7";

        // The Build part of the version number.
        public const string Build    = "911";

        // This is the prefix of the build.
        public const string Prefix = "";

        // This is a postfix that can be appended to the build number.
        public const string Postfix = "";

        // This is the build date of the actual version.
        public const string BuildDate    = "2020-10-14";

        // This is the build time of the actual version.
        public const string BuildTime = "15:40";

        // This is the revision number of the actual version.
        public const string RevisionNumber = "df1c908a9fdff920b881b75a65c389133efd9576";

        // This is the change list of the actual version.
        public const string ChangeList = "df1c908a9fdff920b881b75a65c389133efd9576";

        // This is platform for the build. x86 or x64
        public const string Platform = "x86";

        // The build configuration.
        public const string Configuration = "Release";

        // The build number of a personal build from personal build machine.
        public const string DeveloperBuildRevision = "65534";

        public const string BuildName = Major + "." + Minor + "." + Release + "." + Build;

        public static string BuildNumber
        {
            // Invariant culture keeps the dotted format the same whatever the user's regional
            // settings are.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion
        {
            get { return BuildNumber; }
        }
        
        public static string FullBuildNumber
        {
            // Appends the build part to BuildNumber, giving the same text as BuildName but
            // computed at run time.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        public static bool IsDeveloperBuild
        {
            // True only when the build part equals DeveloperBuildRevision; with the values shown,
            // "911" against "65534", this is false.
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
