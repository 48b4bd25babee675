/*
 * Stamps the proxy assembly with security, COM, CLS and version attributes, and keeps the same
 * build numbers as constants for code to read. Attribute arguments must be compile-time constants,
 * so AssemblyVersion takes the literal BuildName. The computed properties cannot be used there
 * because they format the separate parts at run time.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Tobii.Internal.BuildInfo;
[assembly: AllowPartiallyTrustedCallers]
[assembly: SecurityRules(SecurityRuleSet.Level1)]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, Execution = true)]
[assembly: ComVisible(false)]
[assembly: CLSCompliant(true)]
[assembly: AssemblyVersion(VersionInfo.BuildName)]
[assembly: AssemblyFileVersion("1.4.3.274")]
[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyTitle("QuavaRia2Proxy")]
[assembly: AssemblyDescription("The Tobii Eye Control Surface SDK is a support library for adding eye control to applications to support the general eye control surfaces.")]
[assembly: AssemblyInformationalVersion("Assembly Build Time:2016-07-06 17:46")]
[assembly: AssemblyProduct("Tobii Eye Control Surface SDK")]
[assembly: AssemblyCompany("Tobii AB")]
[assembly: AssemblyCopyright("Copyright Tobii AB 2010-2013")]
namespace Tobii.Internal.BuildInfo
{
    internal static class VersionInfo
    {
        public const string Major = "1";
        public const string Minor = "4";
        public const string Release = "3";
        public const string Build = "274";

        public const string Prefix = "";
        public const string Postfix = "";

        public const string BuildDate = "2016-07-06";
        public const string BuildTime = "17:46";
        public const string RevisionNumber = "12ca4d3ea1ef5171b97961b641568830ebf4e1dd";
        public const string ChangeList = "12ca4d3ea1ef5171b97961b641568830ebf4e1dd";
        public const string Platform = "x86";
        public const string Configuration = "Release";
        public const string DeveloperBuildRevision = "65534";
        public static string BuildNumber
        {
            // Joins Major, Minor and Release using the invariant culture, so the result does not
            // vary with locale, giving "1.4.3".
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Release); }
        }
        public static string AssemblyVersion
        {
            get { return BuildNumber; }
        }
        public static string FullBuildNumber
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
        }
        public const string BuildName = "1.4.3.274";
        public static bool IsDeveloperBuild
        {
            // Compares Build with DeveloperBuildRevision; "274" differs from "65534", so with
            // these values this returns false.
            get { return Build.Equals(DeveloperBuildRevision); }
        }

        public static string Version
        {
            // Kept for compatibility
            get { return BuildNumber; }
        }

    }
    
    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";
        public static string Copyright
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
        }
    }
}
