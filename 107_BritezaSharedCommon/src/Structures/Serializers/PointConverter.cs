/*
 * Converts a Point to and from invariant-culture text, writing "X,Y" and reading the first two
 * separator-delimited numbers.
 */
using System;
using System.Globalization;

namespace Briteza.Shared.Common.Structures.Serializers
{
    public class PointConverter : TypeConverterBase<Point>
    {
        protected override string Convert(Point obj)
        {
            return obj.X.ToString(CultureInfo.InvariantCulture) + InvariantNumberGroupSeparator + obj.Y.ToString(CultureInfo.InvariantCulture);
        }

        protected override Point Convert(string text)
        {
            // Empty pieces are dropped, so "1.5,,2" still yields two parts. Text with more than
            // two parts is accepted, and anything after the second part is ignored.
            var strings = text?.Split(InvariantNumberGroupSeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            if (strings == null || strings.Length < 2) 
                throw GetConvertFromException(text);

            try
            {
                return new Point(Double.Parse(strings[0].Trim(), CultureInfo.InvariantCulture),
                    Double.Parse(strings[1].Trim(), CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                throw GetConvertFromException(text);
            }
        }
    }
}
