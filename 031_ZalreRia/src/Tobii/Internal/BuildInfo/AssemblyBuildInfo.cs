#pragma warning disable 1591
using System;
using System.Globalization;
namespace Tobii.Internal.BuildInfo
{
    /// <summary>
    /// Version info.
    /// </summary>
    internal static class VersionInfo
    {
        /// <summary>
        /// The major version number.
        /// </summary>
        public const string Major = "2";
        /// <summary>
        /// The minor version number.
        /// </summary>
        public const string Minor = "0";
        /// <summary>
        /// The release version number.
        /// </summary>
        public const string Release = "12";
        /// <summary>
        /// The build number.
        /// </summary>
        public const string Build = "4456";
        /// <summary>
        /// The version prefix.
        /// </summary>
        public const string Prefix = "";
        /// <summary>
        /// The version postfix, if it is anything other than "" this is not a release build version.
        /// </summary>
        public const string Postfix = "";
        /// <summary>
        /// The date of build.
        /// </summary>
        public const string BuildDate = "2021-02-26";
        /// <summary>
        /// The time of build.
        /// </summary>
        public const string BuildTime = "13:35";
        /// <summary>
        /// The last Revision number of build.
        /// </summary>
        public const string RevisionNumber = "a13969cd475ff8cbaccce1ff70418797cac403fd";
        /// <summary>
        /// The last Change-list of build (if build was made before changing to git).
        /// </summary>
        public const string ChangeList = "a13969cd475ff8cbaccce1ff70418797cac403fd";
        /// <summary>
        /// This is the platform this build is built for.
        /// </summary>
        public const string Platform = "x86";
        /// <summary>
        /// This is the configuration this build is built for.
        /// </summary>
        public const string Configuration = "Release";
        /// <summary>
        /// Developer builds from personal machines gets this revison number.
        /// </summary>
        public const string DeveloperBuildRevision = "65534";

        /// <summary>
        /// The complete build name, such as "3.15.4.23166".
        /// </summary>
        public const string BuildName = "2.0.12.4456";

        /// <summary>
        /// The build number, such as 3.15.4
        /// </summary>
        public static string BuildNumber
        {
            // Formatting with the invariant culture keeps the separator a dot whatever the
            // machine's locale, so "2", "0", "12" always give "2.0.12".
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }
        
        /// <summary>
        /// The assembly version, such as 3.15.4
        /// </summary>
        public static string AssemblyVersion
        {
            // This is the same three-part string as BuildNumber, without the build part, so 2.0.12
            // rather than 2.0.12.4456.
            get { return BuildNumber; }
        }

        /// <summary>
        /// The complete build number, such as 3.15.4.23166.
        /// </summary>
        public static string FullBuildNumber
        {
            // This appends Build to the three-part number, giving "2.0.12.4456", which matches
            // BuildName as the constants now stand.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        /// <summary>
        /// Checks if the version is from a developer build.
        /// </summary>
        public static bool IsDeveloperBuild
        {
            // This is an ordinal string comparison, so it is true only when Build is exactly
            // "65534". With Build at "4456" it is false.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        /// <summary>
        /// Gets the version: BuildNumber
        /// </summary>
        public static string Version
        {
            // The "{0}" format adds nothing to BuildNumber, so this always returns the same text
            // as BuildNumber.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}", BuildNumber); }
        }
    }

    /// <summary>
    /// Company info.
    /// </summary>
    internal static class CompanyInfo
    {
        /// <summary>
        /// The name of the company.
        /// </summary>
        public const string Company = "Tobii AB";

        /// <summary>
        /// The copyright YearFrom - YearTo string.
        /// </summary>
        public const string CopyrightRange = "2011-2014";

        /// <summary>
        /// Gets the copyright text.
        /// </summary>
        public static string Copyright
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
        }

    }
}
#pragma warning restore 1591
