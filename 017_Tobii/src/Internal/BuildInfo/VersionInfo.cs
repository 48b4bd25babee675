/*
 * Holds build identity as string constants and derives dotted version strings from them.
 * Formatting uses the invariant culture, so the result never depends on the machine's locale.
 */
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "2";
        public const string Minor = "5";
        public const string Release = "0";
        public const string Build = "47";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-04-22";
        public const string BuildTime = "09:24";
        public const string RevisionNumber = "bae031de99ad99d4575e21bde9a4213c92de9aea";
        public const string ChangeList = "bae031de99ad99d4575e21bde9a4213c92de9aea";
        public const string Platform = "AnyCPU";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "2.5.0.47";

        public static string BuildNumber
        {
            // Joins Major, Minor and Release with dots; the current constants give "2.5.0".
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion
        {
            // Same three-part value as BuildNumber, leaving out Build.
            get { return BuildNumber; }
        }

        public static string FullBuildNumber
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        public static bool IsDeveloperBuild
        {
            // Compares the two strings ordinally; "47" against "65534" makes this false.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        public static string Version
        {
            // Another alias of BuildNumber, so it also has no Build part.
            get { return BuildNumber; }
        }
    }
}
