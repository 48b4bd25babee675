using System.Globalization;

namespace Tobii.Internal.BuildInfo 
{
    static class CompanyInfo 
    {
        #region Company Info fields

        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2010-2013";

        #endregion

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        public static string Copyright
        {
            get
            {
                // Invariant culture keeps the text the same whatever the machine's locale settings
                // are.
                return string.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
