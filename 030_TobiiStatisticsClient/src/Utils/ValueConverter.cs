using System;
using System.Globalization;
using System.Net;

namespace Tobii.Statistics.Client.Utils
{
    /// <summary>
    /// Turns an argument into a URL-encoded string for the text output formats. Null becomes
    /// "null". A decimal, double or float is formatted with the invariant culture, and any other
    /// value uses its own ToString.
    /// </summary>
    public class ValueConverter
    {
        public string Convert(object paramter)
        {
            var p = paramter ?? "null";
            var encodedValue = "";
            if (p is decimal || p is double || p is float)
            {
                // Magnitudes above 0.1 keep at most three decimals, so 3.14159 gives "3.142".
                // Smaller ones, including exactly 0.1, print in full, so 0.0001234 gives
                // "0.0001234" rather than rounding to "0".
                encodedValue = Math.Abs(System.Convert.ToDouble(p)) > 0.1
                    ? string.Format(CultureInfo.InvariantCulture, "{0:0.###}", p)
                    : string.Format(CultureInfo.InvariantCulture, "{0}", p);
            }
            else
            {
                encodedValue = p.ToString();
            }

            return WebUtility.UrlEncode(encodedValue);
        }
    }
}
