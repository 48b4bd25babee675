/*
 * Converts a Rectangle to and from invariant-culture text of four numbers in the order X, Y,
 * Width, Height, joined by the invariant group separator.
 */
using System;
using System.Globalization;

namespace Briteza.Shared.Common.Structures.Serializers
{
    public class RectangleConverter : TypeConverterBase<Rectangle>
    {
        protected override string Convert(Rectangle obj)
        {
            return $"{obj.X.ToString(CultureInfo.InvariantCulture)}{InvariantNumberGroupSeparator}{obj.Y.ToString(CultureInfo.InvariantCulture)}{InvariantNumberGroupSeparator}{obj.Width.ToString(CultureInfo.InvariantCulture)}{InvariantNumberGroupSeparator}{obj.Height.ToString(CultureInfo.InvariantCulture)}";
        }

        protected override Rectangle Convert(string text)
        {
            var strings =
                text?.Split(InvariantNumberGroupSeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            // Fewer than four non-empty parts is rejected; extra parts beyond the fourth are
            // ignored.
            if (strings == null || strings.Length < 4)
            {
                throw GetConvertFromException(text);
            }

            // A number that fails to parse throws here uncaught, and the base ConvertFrom turns
            // that into the standard conversion exception.
            return new Rectangle(Double.Parse(strings[0].Trim(), CultureInfo.InvariantCulture), Double.Parse(strings[1].Trim(), CultureInfo.InvariantCulture), Double.Parse(strings[2].Trim(), CultureInfo.InvariantCulture), Double.Parse(strings[3].Trim(), CultureInfo.InvariantCulture));
        }
    }
}
