/*
 * Stamps build metadata as constants and derives version strings from them. BuildNumber joins the
 * major, minor and release parts, and AssemblyVersion and Version both return it unchanged.
 * FullBuildNumber adds the Build counter, and IsDeveloperBuild compares that counter with a
 * reserved revision value.
 */
namespace Tobii.Internal.BuildInfo
{
    using System;
    using System.Globalization;
 
    internal static class VersionInfo
    {
        public const string Major = "2";
        public const string Minor = "8";
        public const string Release = "0";
        public const string Build = @"4328";
        public const string Prefix = "";
        public const string Postfix = @"";
        public const string BuildDate = @"2017-04-05";
        public const string BuildTime = @"15:57";
        public const string RevisionNumber = @"a7cb3e50c90eb61a8e1e79da928c186ac212fa84";
        public const string ChangeList = @"a7cb3e50c90eb61a8e1e79da928c186ac212fa84";
        public const string Platform = @"x86";
        public const string Configuration = @"Release";
        public const string DeveloperBuildRevision = "65534";
        public const string BuildName = @"2.8.0.4328";

        public static string BuildNumber
        {
            get
            {
                // With Major "2", Minor "8" and Release "0" this yields "2.8.0".
                return String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release);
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
                // This appends Build to BuildNumber, so "2.8.0" and "4328" give "2.8.0.4328", the
                // same text as BuildName.
                return String.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build);
            }
        }

        public static bool IsDeveloperBuild
        {
            get
            {
                // This is an ordinal string comparison, so "4328" against "65534" returns false
                // for these constants.
                return Build.Equals(DeveloperBuildRevision);
            }
        }

        public static string Version
        {
            get
            {
                return BuildNumber;
            }
        }
    }
}
