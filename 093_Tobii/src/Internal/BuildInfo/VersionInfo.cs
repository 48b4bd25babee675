/*
 * Holds build details as compile-time string constants and derives version strings from them. The
 * three-part number is built once, and the assembly, full-build and plain version properties all
 * reuse it.
 */
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "3";
        public const string Minor = "0";
        public const string Release = "6";
        public const string Build = "930";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2018-12-21";
        public const string BuildTime = "13:51";
        public const string RevisionNumber = "33263bc741d41c0e2d22b74c22c1341368806cf7";
        public const string ChangeList = "33263bc741d41c0e2d22b74c22c1341368806cf7";
        public const string Platform = "AnyCPU";
        public const string Configuration = "Debug";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "3.0.6.930";

        public static string BuildNumber
        {
            // Joins the three leading parts with dots, which gives "3.0.6" with the current
            // constants.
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
            // This is string equality, not a numeric test: "930" differs from "65534", so the
            // result is false until the build counter has exactly that text.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        public static string Version
        {
            get { return BuildNumber; }
        }
    }
}
