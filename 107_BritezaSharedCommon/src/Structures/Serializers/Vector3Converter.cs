/*
 * Converts a Vector3 to and from invariant-culture text of three numbers "X,Y,Z", so Vector3(1,
 * 2.5, 0) becomes "1,2.5,0".
 */
using System;
using System.Globalization;

namespace Briteza.Shared.Common.Structures.Serializers
{
    public class Vector3Converter : TypeConverterBase<Vector3>
    {
        protected override string Convert(Vector3 obj)
        {
            return obj.X.ToString(CultureInfo.InvariantCulture) + InvariantNumberGroupSeparator + obj.Y.ToString(CultureInfo.InvariantCulture) + InvariantNumberGroupSeparator + obj.Z.ToString(CultureInfo.InvariantCulture);
        }

        protected override Vector3 Convert(string text)
        {
            var strings = text?.Split(InvariantNumberGroupSeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            // Null text or fewer than three non-empty parts fails at once; with more than three
            // parts, only the first three are used.
            if (strings == null || strings.Length < 3)
                throw GetConvertFromException(text);

            try
            {
                // Each trimmed part is parsed with the invariant culture, so a decimal point,
                // never a comma, marks fractions.
                return new Vector3(Double.Parse(strings[0].Trim(), CultureInfo.InvariantCulture),
                    Double.Parse(strings[1].Trim(), CultureInfo.InvariantCulture), Double.Parse(strings[2].Trim(), CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                throw GetConvertFromException(text);
            }
        }
    }
}
