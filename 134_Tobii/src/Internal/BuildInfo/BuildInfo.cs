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

        /// <summary>
        /// Joins Major, Minor and Release with dots under invariant culture, giving "2.8.0".
        /// AssemblyVersion and Version return the same text.
        /// </summary>
        public static string BuildNumber => string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);

        public const string BuildName = "2.8.0.4328";
        
        public static string AssemblyVersion => BuildNumber;

        /// <summary>
        /// Appends Build to BuildNumber, giving "2.8.0.4328", the same text as BuildName.
        /// </summary>
        public static string FullBuildNumber => $"{BuildNumber}.{Build}";

        /// <summary>
        /// True only when Build equals DeveloperBuildRevision; with these values, "4328" against
        /// "65534", it is false.
        /// </summary>
        public static bool IsDeveloperBuild => Build.Equals(DeveloperBuildRevision);

        public static string Version => BuildNumber;
    }

    static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2015";

        public static string Copyright => $"Copyright {Company} {CopyrightRange}";
    }
}
