namespace Tobii.Internal.BuildInfo
{
    using System.Globalization;

    /// <summary>
    /// Class with static const fields used when building the application in continuous integration server.
    /// </summary>
    internal static class VersionInfo
    {
        /// <summary>
        /// Version parts are strings so they can be concatenated into the const BuildName at
        /// compile time; each part should stay a plain decimal number.
        /// </summary>
        public const string Major = "1";
        public const string Minor = "1";
        public const string Release = "0";
        public const string Build = "72";
        public const string Prefix = "";    // Used when building a special version (Gold or Beta)
        public const string Postfix = "";   // Used when building a special version (Gold or Beta)

        public const string BuildDate = "2016-12-14";           // Don't change this manually.
        public const string BuildTime = "09:04";                // Don't change this manually.
        public const string RevisionNumber = "b39f8cb0cf045ed1ae8bd854e01ebeeb65d6cef6";      // Don't change this manually.
        public const string ChangeList = "b39f8cb0cf045ed1ae8bd854e01ebeeb65d6cef6";           // Don't change this manually.
        public const string Platform = "x86";      // Specifies build target Platform (x86, x64, Any CPU, etc.) 
        public const string Configuration = "Release";  // Specify the build configuration used for building: Release/Debug
        public const string DeveloperBuildRevision = "65534";   // The build revision used for locally built executables (when not running in TeamCity)
        public const string BuildName = VersionInfo.Major + "." + VersionInfo.Minor + "." + VersionInfo.Release + "." + VersionInfo.Build;

        /// <summary>
        /// Gets version number for AssemblyInfo.cs. This version number should be used when updating AssemblyVersion and
        /// AssemblyFileVersion
        /// </summary>
        public static string BuildNumber
        {
            // Invariant culture keeps the output independent of the machine's regional settings,
            // giving "1.1.0" here.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }

        /// <summary>
        /// Gets the assembly version. Same as <see cref="BuildNumber"/>. This version number should be used in AssemblyVersion and AssemblyFileVersion.
        /// </summary>
        public static string AssemblyVersion
        {
            get { return BuildNumber; }
        }

        /// <summary>
        /// Gets full version number (including build) suitable for example installer files
        /// </summary>
        public static string FullBuildNumber
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }

        /// <summary>
        /// Get a value indicating whether this is a build revision created by a developer.
        /// </summary>
        public static bool IsDeveloperBuild
        {
            // Ordinal string comparison, so "065534" or a padded value is not counted as a
            // developer build; only a Build of exactly "65534" is.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        /// <summary>
        /// Gets a properly-formatted version string.
        /// </summary>
        public static string Version
        {
            get { return BuildNumber; }
        }
    }
}
