// NOTE!!! This file is auto-generated - changes will be overwritten on build!!!
namespace Tobii.Internal.BuildInfo
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Exposes build constants and derives the version strings from them with invariant formatting,
    /// so the output never depends on the current culture.
    /// </summary>
    internal static class VersionInfo
    {
        // The build parameters
        public const string Major = "2";
        public const string Minor = "1";
        public const string Release = "3";
        public const string Build = "289";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2016-02-01";
        public const string BuildTime = "13:22";
        public const string RevisionNumber = "6a0d3d0dd1b49ccb7b27ceed2cb4003f67793bc4";
        public const string ChangeList = "6a0d3d0dd1b49ccb7b27ceed2cb4003f67793bc4";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        
        // The build number as a readable string
        public const string BuildName = @"2.1.3.289";

        /// <summary>
        /// Joins only Major, Minor and Release: with the constants above this gives "2.1.3",
        /// leaving out Build.
        /// </summary>
        public static string BuildNumber
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
            }
        }

        /// <summary>
        /// Deliberately the same three-part string as BuildNumber, without the Build part.
        /// </summary>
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

        /// <summary>
        /// Returns whether or not this build is a developer build
        /// </summary>
        public static bool IsDeveloperBuild
        {
            get
            {
                // This is a string equality check, not a numeric one: "289" differs from "65534",
                // so this returns false for the values shown.
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        // old
        public static string Version { get { return BuildNumber; } }
    }
}
