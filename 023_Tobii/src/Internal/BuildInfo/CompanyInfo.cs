namespace Tobii.Internal.BuildInfo
{
    using System;
    using System.Globalization;
    
    internal static class CompanyInfo
    {
        public const string Company = "Tobii AB";
        public const string CopyrightRange = "2015";

        public static string Copyright 
        {
            get
            {
                // Invariant culture keeps this text the same under every user locale.
                return String.Format(CultureInfo.InvariantCulture, "Copyright {0} {1}", Company, CopyrightRange);
            }
        }
    }
}
