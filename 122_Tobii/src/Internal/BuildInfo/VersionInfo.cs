using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Tobii.Internal.BuildInfo
{
  /// <summary>
  /// Version info
  /// </summary>
  static class VersionInfo
  {
    public const string Major = "1";
    public const string Minor = "5";
    public const string Release = "3";
    public const string Build = "375";
    public const string Prefix = "";
    public const string Postfix = "";

    public const string BuildDate = "2017-09-20";
    public const string BuildTime = "21:25";

    public const string RevisionNumber = "413e9ed3b4837edc5fc652c3990ea62ab50a1637";
    public const string ChangeList = "413e9ed3b4837edc5fc652c3990ea62ab50a1637";

    public const string Platform = @"x86";
    public const string Configuration = @"Release";
    public const string DeveloperBuildRevision = @"65534";

    /// <summary>
    /// BuildName is a separate literal and is not computed from Major, Minor, Release and Build.
    /// </summary>
    public const string BuildName = "1.5.3.375";

    /// <summary>
    /// Joins Major, Minor and Release, giving "1.5.3" here; AssemblyVersion and Version return this
    /// same value.
    /// </summary>
    public static string BuildNumber
    {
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

    public static bool IsDeveloperBuild
    {
      // Ordinal string comparison: Build "375" against "65534" is false, so this is not a
      // developer build.
      get { return Build.Equals(DeveloperBuildRevision); }
    }

    public static string Version
    {
      get { return BuildNumber; }
    }
  }

  /// <summary>
  /// Copyright and company information
  /// </summary>
  static class CompanyInfo
  {
    public const string Company = "Tobii AB";
    public const string CopyrightRange = "2010-2013";

    public static string Copyright
    {
      get { return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange); }
    }
  }
}
