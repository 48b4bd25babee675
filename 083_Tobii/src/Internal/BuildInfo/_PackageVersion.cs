/*
 * Holds build constants and derives version strings from them. All formatting uses the invariant
 * culture, so the results do not change with the machine's locale. BuildNumber joins Major, Minor
 * and Release, giving "1.19.0", and AssemblyVersion and Version both return that three-part value.
 * FullBuildNumber appends Build, giving "1.19.0.8005", which matches BuildName.
 */
using System.Globalization;

namespace Tobii.Internal.BuildInfo {
    internal static class VersionInfo {
        public const string Major = "1";
        public const string Minor = "19";
        public const string Release = "0";
        public const string Build = "8005";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-04-06";
        public const string BuildTime = "10:19";
        public const string RevisionNumber = "4a33c039021c71f6d78582a4a7edef22c12a5231";
        public const string ChangeList = "4a33c039021c71f6d78582a4a7edef22c12a5231";
        public const string Platform = "Win32";
        public const string Configuration = "Release";
        /// <summary>
        /// Build is compared with this value to tell developer builds apart from regular ones.
        /// </summary>
        public const string DeveloperBuildRevision = "65534";

        public const string BuildName =
            "1.19.0.8005";

        public static string BuildNumber {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        public static string AssemblyVersion {
            get { return BuildNumber; }
        }

        public static string FullBuildNumber {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        /// <summary>
        /// This is a plain string comparison: "8005" differs from "65534", so with these values it
        /// returns false.
        /// </summary>
        public static bool IsDeveloperBuild {
            get { return (Build.Equals(DeveloperBuildRevision)); }
        }

        public static string Version {
            get { return BuildNumber; }
        }
    }

    internal static class CompanyInfo {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";

        public static string Copyright {
            get {
                return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
