/*
 * Compares two activation keys while ignoring hyphens, so grouped and ungrouped forms of one key
 * match.
 */
namespace Tobii.Licensing.Logic
{
    public static class LicenseKeyExtensions
    {
        private const string Hyphen = "-";

        public static bool ActivationKeyEquals(this string key1, string key2)
        {
            if (key1 == null || key2 == null)
            {
                return false;
            }
            
            var k1 = key1.Replace(Hyphen, string.Empty);
            var k2 = key2.Replace(Hyphen, string.Empty);

            // Ordinal and case-sensitive: "AB-CD" equals "ABCD" but not "abcd".
            return k1 == k2;
        }
    }
}
