/*
 * Base for strongly typed WPF value converters that can also be used inline in XAML as markup
 * extensions. Convert casts the bound value to TSource and walks a chain of TryConvert overloads,
 * each dropping one argument, so a subclass overrides only the overload with the inputs it needs.
 * A false result becomes Binding.DoNothing, so the binding leaves its target unchanged.
 * ConvertBack follows the same path through its single TryConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    public abstract class ValueConverter<TSource, TTarget> : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a TSource makes this cast throw instead of returning DoNothing.
            if (TryConvert((TSource) value, parameter, culture, out var result))
            {
                return result;
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (TryConvertBack((TTarget) value, parameter, culture, out var result))
            {
                return result;
            }

            return Binding.DoNothing;
        }

        protected virtual bool TryConvert(TSource value, object parameter, CultureInfo culture, out TTarget result)
        {
            return TryConvert(value, parameter, out result);
        }

        protected virtual bool TryConvert(TSource value, object parameter, out TTarget result)
        {
            return TryConvert(value, out result);
        }

        protected virtual bool TryConvert(TSource value, out TTarget result)
        {
            result = default(TTarget);
            return false;
        }

        protected virtual bool TryConvertBack(TTarget value, object parameter, CultureInfo culture, out TSource result)
        {
            result = default(TSource);
            return false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
