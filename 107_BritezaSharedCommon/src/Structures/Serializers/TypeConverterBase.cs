/*
 * Bridges the reflection-based TypeConverter API to two typed Convert methods that subclasses
 * supply: one turns a T into text and the other parses text back. Only string is accepted as
 * source or destination. ConvertFrom wraps any parse failure in the converter's standard
 * conversion exception. The culture argument plays no part, so the text is always invariant.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Briteza.Shared.Common.Structures.Serializers
{
    /// <summary>
    /// Common base class for type converters.
    /// </summary>
    public abstract class TypeConverterBase<T> : TypeConverter
    {
        /// <summary>
        /// The invariant culture's group separator is a comma, so the subclasses write and split
        /// values on ",".
        /// </summary>
        protected string InvariantNumberGroupSeparator { get; } = CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator;
        protected char[] InvariantNumberGroupSeparatorChars { get; } = CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator.ToArray();

        protected abstract string Convert(T obj);

        protected abstract T Convert(string text);

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                throw GetConvertFromException(value);
            }

            try
            {
                return Convert(text);
            }
            catch (Exception)
            {
                throw GetConvertFromException(text);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a T going to string is handled here; any other value or target type goes to the
            // base TypeConverter.
            if (value is T obj)
            {
                if (destinationType == typeof(string))
                {
                    return Convert(obj);
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
