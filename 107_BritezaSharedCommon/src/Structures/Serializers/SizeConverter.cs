/*
 * Converts a Size to and from invariant-culture text "Width,Height", so Size(800, 600) becomes
 * "800,600".
 */
using System;
using System.Globalization;

namespace Briteza.Shared.Common.Structures.Serializers
{
    public class SizeConverter : TypeConverterBase<Size>
    {
        protected override string Convert(Size obj)
        {
            return obj.Width.ToString(CultureInfo.InvariantCulture) + InvariantNumberGroupSeparator + obj.Height.ToString(CultureInfo.InvariantCulture);
        }

        protected override Size Convert(string text)
        {
            var strings = text?.Split(InvariantNumberGroupSeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            // Null text, or fewer than two non-empty parts after splitting, is rejected with the
            // converter's standard conversion exception.
            if (strings == null || strings.Length < 2)
                throw GetConvertFromException(text);

            try
            {
                // Parts are trimmed before parsing, so "800, 600" is read the same as "800,600".
                // Parse failures are rewrapped the same way.
                return new Size(Double.Parse(strings[0].Trim(), CultureInfo.InvariantCulture),
                    Double.Parse(strings[1].Trim(), CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                throw GetConvertFromException(text);
            }
        }
    }
}
