using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    static class VersionInfo
    {
        public const string Major = "2";
        public const string Minor = "8";
        public const string Release = "0";
        public const string Build = "4328";
        public const string Prefix = "";
        public const string Postfix = "";
        public const string BuildDate = "2017-04-05";
        public const string BuildTime = "15:57";
        public const string RevisionNumber = "a7cb3e50c90eb61a8e1e79da928c186ac212fa84";
        public const string ChangeList = "a7cb3e50c90eb61a8e1e79da928c186ac212fa84";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = "2.8.0.4328";

        /// <summary>
        /// Joins Major, Minor and Release with dots. AssemblyVersion and Version both return this
        /// value, so all three always match.
        /// </summary>
        public static string BuildNumber { get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); } }
        public static string AssemblyVersion { get { return BuildNumber; } }
        /// <summary>
        /// Adds the Build counter as a fourth dot-separated part.
        /// </summary>
        public static string FullBuildNumber { get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); } }
        /// <summary>
        /// String.Equals(string) compares ordinally, so this is true only when Build matches
        /// DeveloperBuildRevision exactly, character for character.
        /// </summary>
        public static bool IsDeveloperBuild { get { return Build.Equals(DeveloperBuildRevision); } }
        public static string Version { get { return BuildNumber; } }
    }

    static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2015";

        public static string Copyright { get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); } }
    }
}
