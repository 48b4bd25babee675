/*
 * Parses a comma-separated string of four numbers, read with the invariant culture, into a
 * Rectangle.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Generic.Converters
{
    public class RegionConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var stringValue = value as string;
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            // Input without any comma converts to null.
            if (stringValue.IndexOf(',') < 0)
            {
                return null;
            }

            var parts = stringValue.Split(',');
            
            // Return in case not parsable properly
            var doubleValues = parts.Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            // A part that is not a number makes double.Parse throw before this count check, while
            // a well-formed list of some other length yields null. "0,0,100,50" passes 0, 0, 100
            // and 50 to the Rectangle constructor in that order.
            if (doubleValues.Length != 4)
            {
                return null;
            }

            var regionOfInterest = new Rectangle(doubleValues[0], doubleValues[1], doubleValues[2], doubleValues[3]);

            return regionOfInterest;
        }
    }
}
