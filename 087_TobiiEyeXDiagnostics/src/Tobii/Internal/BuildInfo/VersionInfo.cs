namespace Tobii.Internal.BuildInfo
{
    using System;

    /// <summary>
    /// Contains the version number of the build.
    /// </summary>
    internal static class VersionInfo
    {
        /// <summary>
        /// The minor version.
        /// </summary>
        public const string Minor = "4";

        /// <summary>
        /// The major version.
        /// </summary>
        public const string Major = "1";

        /// <summary>
        /// The release number.
        /// </summary>
        public const string Release = "0";

        /// <summary>
        /// The build number.
        /// </summary>
        public const string Build = "5343";

        /// <summary>
        /// The prefix string.
        /// </summary>
        public const string Prefix = "";

        /// <summary>
        /// The postfix string.
        /// </summary>
        public const string Postfix = "";

        /// <summary>
        /// The build date.
        /// </summary>
        public const string BuildDate = "2015-06-12";

        /// <summary>
        /// The build time.
        /// </summary>
        public const string BuildTime = "14:35";

        /// <summary>
        /// The revision number.
        /// </summary>
        public const string RevisionNumber = "7c246b4eb88b033199c04f03ed4a6dd84556a838";

        /// <summary>
        /// The change list.
        /// </summary>
        public const string ChangeList = "7c246b4eb88b033199c04f03ed4a6dd84556a838";

        /// <summary>
        /// The platform.
        /// </summary>
        public const string Platform = "x86";

        /// <summary>
        /// The configuration.
        /// </summary>
        public const string Configuration = "Release";

        /// <summary>
        /// The developer build revision.
        /// </summary>
        public const string DeveloperBuildRevision = "65534";

        /// <summary>
        /// The build name.
        /// </summary>
        public const string BuildName = "1.4.0.5343";

        /// <summary>
        /// Gets the build number (e.g. '1.2.3').
        /// </summary>
        public static string BuildNumber
        {
            get
            {
                // Invariant culture keeps the output independent of the user's locale. With the
                // current constants this gives "1.4.0".
                return String.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0}.{1}.{2}",
                    Major,
                    Minor,
                    Release);
            }
        }

        /// <summary>
        /// Gets the assembly version (e.g. '1.2.3').
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                // Leaves out Build, so this changes whenever BuildNumber's format changes.
                return BuildNumber;
            }
        }

        /// <summary>
        /// Gets the full build number (e.g. '1.2.3.4').
        /// </summary>
        public static string FullBuildNumber
        {
            get
            {
                // Yields "1.4.0.5343" with the current constants, which matches BuildName.
                // BuildName is a separate literal and is not derived from these parts, so changing
                // one leaves the other stale.
                return String.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0}.{1}",
                    BuildNumber,
                    Build);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this build is developer build or official build.
        /// </summary>
        public static bool IsDeveloperBuild
        {
            get
            {
                // Ordinal, case-sensitive string comparison, so any difference in spacing or
                // leading zeros counts as an official build. With the current constants, "5343"
                // does not equal "65534", so this is false.
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        /// <summary>
        /// Gets the version (e.g. '1.2.3').
        /// </summary>
        public static string Version
        {
            get
            {
                // Same value as AssemblyVersion. Both follow BuildNumber.
                return BuildNumber;
            }
        }
    }
}
