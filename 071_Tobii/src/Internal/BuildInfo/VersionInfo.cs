namespace Tobii.Internal.BuildInfo
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Represents Tobii versioning information.
    /// </summary>
    /// <example>
    /// Example of access to this static class from outside this class:
    ///
    /// <code>
    /// string version = VersionInfo.Version;
    /// </code>
    /// </example>
    internal static class VersionInfo
    {
        /// <summary>
        /// Major revision number.
        /// </summary>
        public const string Major = "1";

        /// <summary>
        /// Minor revision number.
        /// </summary>
        public const string Minor = "14";

        /// <summary>
        /// Release revision number.
        /// </summary>
        public const string Release = "0";

        /// <summary>
        /// Build number, digit count varies from project to project.
        /// </summary>
        public const string Build = "6825";

        /// <summary>
        /// String that is to be prepended to the build number when presenting it to users.
        /// </summary>
        public const string Prefix = "";

        /// <summary>
        /// String that is to be appended to the build number when presenting it to users.
        /// </summary>
        public const string Postfix = "";

        /// <summary>
        /// Build date.
        /// </summary>
        public const string BuildDate = "2016-08-22";

        /// <summary>
        /// Build time.
        /// </summary>
        public const string BuildTime = "15:00";

        /// <summary>
        /// The revision number obtained from SCM.
        /// (git rev-parse HEAD).
        /// If building a week build that bumps the build number, define SCM_REV_NUMBER on the commandline.
        /// </summary>
        public const string RevisionNumber = "de681d44e62af657cb8910367f3d1a381caa3844";

        /// <summary>
        /// The revision number obtained from SCM.
        /// git log -1 --pretty=format:%H sourcefile, to get tip revision number for source file only
        /// </summary>
        public const string ChangeList = "de681d44e62af657cb8910367f3d1a381caa3844";

        /// <summary>
        /// The platform (bitness).
        /// It should be on the format e.g. [Software] [Specification] [Platform].
        /// </summary>
        public const string Platform = "x86";

        /// <summary>
        /// The build configuration.
        /// It should be on the format e.g. [Software] [Specification] [Platform] [Configuration].
        /// </summary>
        public const string Configuration = "Release";

        /// <summary>
        /// Developer build revision inserted when a build is taken from local code changes or a private branch.
        /// </summary>
        public const string DeveloperBuildRevision = "65534";

        /// <summary>
        /// The build name, constructed from build number and build postfix.
        /// </summary>
        public const string BuildName = Major + "." + Minor + "." + Release + "." + Build + Postfix;

        /// <summary>
        /// Gets the build number, constructed by Major, Minor and Release.
        /// </summary>
        public static string BuildNumber
        {
            get
            {
                // InvariantCulture keeps the output the same on every machine. With the current
                // constants this yields "1.14.0", with no build number, prefix or postfix.
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
            }
        }

        /// <summary>
        /// Returns a version string suitable for embedding in a assembly (i.e Major.Minor.Release).
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                // This has three parts and no build number. Changing BuildNumber's format changes
                // the assembly version string too.
                return BuildNumber;
            }
        }

        /// <summary>
        /// Gets the full build number, constructed by BuildNumber and Build;.
        /// </summary>
        public static string FullBuildNumber
        {
            get
            {
                // This adds Build to BuildNumber, giving "1.14.0.6825". Prefix and Postfix are
                // left out, so for the current constants it matches BuildName only because Postfix
                // is empty.
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
            }
        }

        /// <summary>
        /// A developer build is detected only when Build holds exactly DeveloperBuildRevision
        /// ("65534"). The check uses ordinal string equality, so a padded value such as "065534"
        /// would not count. With Build at "6825" this returns false.
        /// </summary>
        public static bool IsDeveloperBuild
        {
            get {
                // Both operands are compile-time constants, so the result cannot change at run
                // time and only depends on the values the build writes into this file.
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        public static string Version
        {
            // Version is the same three-part string as BuildNumber, not the four-part
            // FullBuildNumber.
            get { return BuildNumber; }
        }
    }
}
