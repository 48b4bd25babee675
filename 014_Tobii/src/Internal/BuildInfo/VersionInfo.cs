/*
 * Holds the build's version parts as compile-time constants and builds dotted version strings from
 * them, formatted with the invariant culture so the result never depends on the machine's locale.
 */
using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
  internal static class VersionInfo
  {
    public const string Major = "1";
    public const string Minor = "19";
    public const string Release = "0";
    public const string Build = "7166";
    public const string Prefix = "";
    public const string Postfix = "";
    public const string BuildDate = "2017-04-10";
    public const string BuildTime = "13:57";
    public const string RevisionNumber = "c8a7d19d9988d35d8f8eabfda5e2c2fd5cc43f63";
    public const string ChangeList = "c8a7d19d9988d35d8f8eabfda5e2c2fd5cc43f63";
    public const string Platform = "x86";
    public const string Configuration = "Release";
    public const string DeveloperBuildRevision = "65534";

    public const string BuildName = "1.19.0.7166";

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
      // Appends the build part to the three-part number: with the current constants, 1.19.0 and
      // 7166 give 1.19.0.7166, the same text as BuildName.
      get { return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", BuildNumber, Build); }
    }

    public static bool IsDeveloperBuild
    {
      // The string comparison is ordinal. With Build 7166 and DeveloperBuildRevision 65534, this
      // returns false.
      get { return Build.Equals(DeveloperBuildRevision); }
    }

    #region Deprecated
    public static string Version
    {
      get { return BuildNumber; }
    }
    #endregion
  }
}
