#region

using System.Globalization;

#endregion

namespace Tobii.Internal.BuildInfo 
{
    /// <summary>
    /// Every member is a const or reads only consts, so each value is fixed when this library is
    /// compiled and has to be regenerated for every build.
    /// </summary>
    internal static class VersionInfo
    {
        #region Actual version fields

#pragma warning disable 109

        /// <summary>
        /// The new modifier has nothing to hide in a static class, so warning 109 is turned off
        /// around these fields.
        /// </summary>
        public new const string Major = "1";
        public new const string Minor = "19";
        public new const string Release = "0";
        public new const string Build = "8005";
        public new const string Prefix = "";
        public new const string Postfix = "";
        public new const string BuildDate = "2017-04-06";
        public new const string BuildTime = "10:19";
        public new const string RevisionNumber = "4a33c039021c71f6d78582a4a7edef22c12a5231";
        public new const string ChangeList = "4a33c039021c71f6d78582a4a7edef22c12a5231";
        public new const string Platform = "Win32";
        public new const string Configuration = "Release";
        public new const string DeveloperBuildRevision = "65534";
        /// <summary>
        /// BuildName is not derived from Major, Minor, Release and Build, so it has to be kept in
        /// step with them by hand. The assembly attributes read it, and AssemblyVersion needs four
        /// numeric parts, each 65535 or less.
        /// </summary>
        public new const string BuildName = "1.19.0.8005";
        #endregion

#pragma warning restore 109

        #region Version Properties

        /// <summary>
        /// Gets the build number, which is the concatenation of Major, Minor and Release
        /// </summary>
        public static string BuildNumber
        {
            get
            {
                // Formatting with the invariant culture makes the text the same on every machine,
                // for example "1.19.0".
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
            }
        }

        /// <summary>
        /// Gets the assembly version, which currently is the same as the build number
        /// </summary>
        public static string AssemblyVersion
        {
            get
            {
                return BuildNumber;
            }
        }

        /// <summary>
        /// Gets the full build number, which is the concatenation of BuildNumber and Build
        /// </summary>
        public static string FullBuildNumber
        {
            get
            {
                // This adds Build as the fourth part, for example "1.19.0.8005".
                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a developer build.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is a developer build; otherwise, <c>false</c>.
        /// </value>
        public static bool IsDeveloperBuild
        {
            get
            {
                // This is an ordinal string comparison. It is true only when Build is exactly
                // "65534".
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public static string Version
        {
            get
            {
                return BuildNumber;
            }
        }

        #endregion
    }
}
