/*
 * Type converter that lets a PanningProfile be read from a string, matching enum names
 * case-insensitively.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Core.Input.Generic.Converters
{
    public class PanningProfileConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Null, empty and non-string input all convert to null rather than to an enum value.
            var stringValue = value as string;
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            PanningProfile result;
            // Enum.TryParse also accepts numeric strings, including values with no named member.
            if (Enum.TryParse(stringValue, true, out result))
            {
                return result;
            }

            // Unrecognized text falls back to Vertical instead of throwing.
            return result = PanningProfile.Vertical; // Default value in case we are asked to parse incorrect format
        }
    }
}
