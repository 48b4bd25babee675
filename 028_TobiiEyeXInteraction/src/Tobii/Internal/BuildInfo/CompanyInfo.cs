using System.Globalization;

namespace Tobii.Internal.BuildInfo
{
    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2015";

        public static string Copyright => string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
    }
}
