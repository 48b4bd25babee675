/*
 * Holds build identification as string constants and derives version strings from them.
 * BuildNumber joins Major, Minor and Release, AssemblyVersion and Version return it unchanged, and
 * FullBuildNumber appends Build.
 */
using System.Globalization;

namespace Tobii.Internal.BuildInfo {
    internal static class VersionInfo {
        public const string Major = "2";
        public const string Minor = "0";
        public const string Release = "5";
        public const string Build = "177";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-02-23";
        public const string BuildTime = "10:13";
        public const string RevisionNumber = "f2b047594fc5ca71dcde71479a5c7e46160b6387";
        public const string ChangeList = "f2b047594fc5ca71dcde71479a5c7e46160b6387";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "2.0.5.177";
        public static string BuildNumber
        {
            get
            {
                // With the current constants this yields "2.0.5"; the invariant culture keeps the
                // format independent of the thread's culture.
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
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
            }
        }
        public static bool IsDeveloperBuild
        {
            get
            {
                // Ordinal string comparison of Build with DeveloperBuildRevision; "177" against
                // "65534" gives false.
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
}
