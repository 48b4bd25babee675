/*
 * Holds build metadata as string constants and builds version strings from them. BuildNumber joins
 * the first three parts, FullBuildNumber adds the build count, and AssemblyVersion and the
 * obsolete Version both return BuildNumber. IsDeveloperBuild compares the build against a reserved
 * revision value.
 */
#pragma warning disable 1591
#pragma warning restore 1591

namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "0";
        public const string Minor = "4";
        public const string Release = "2";
        public const string Build = "582";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-09-11";
        public const string BuildTime = "14:12";
        public const string RevisionNumber = "9875f3253bca5361303eecf7654ef7fe3fc438a0";
        public const string ChangeList = "9875f3253bca5361303eecf7654ef7fe3fc438a0";
        public const string Platform = "Win32";
        public const string Configuration = "Debug";

        public const string DeveloperBuildRevision = "65534";

        /// <summary>
        /// Concatenated at compile time, so it stays a constant; with the values here it reads
        /// 0.4.2.582.
        /// </summary>
        public const string BuildName = Major + "." + Minor + "." + Release + "." + Build;

        public static string BuildNumber
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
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
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
            }
        }

        public static bool IsDeveloperBuild
        {
            get
            {
                // Ordinal string comparison; with Build set to 582 this returns false.
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        [System.Obsolete("Use properties BuildNumber or FullBuildNumber instead.")]
        public static string Version
        {
            get
            {
                return BuildNumber;
            }
        }
    }
}
