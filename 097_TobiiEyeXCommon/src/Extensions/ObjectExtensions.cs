using System;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Equals that also takes null on either side: two nulls are equal.
        /// </summary>
        public static bool SafeEquals<T>(this T self, T other)
        {
            return Equals(self, other);
        }

        /// <summary>
        /// The runtime type, or null for a null reference.
        /// </summary>
        public static Type SafeGetType(this object self)
        {
            return self?.GetType();
        }

        /// <summary>
        /// Whether the value can be held by a variable of the given type (null: by any reference or
        /// nullable type).
        /// </summary>
        public static bool Is(this object self, Type type)
        {
            return self.SafeGetType().Is(type);
        }

        /// <summary>
        /// Runs the action with the value when it is a <typeparamref name="T"/>; returns whether it ran.
        /// </summary>
        public static bool As<T>(this object self, Action<T> action) where T : class
        {
            var value = self as T;
            if (value == null)
            {
                return false;
            }

            action(value);
            return true;
        }

        /// <summary>
        /// The value as a property bag: a bag as it is, a convertible through its own conversion,
        /// anything else projected by a <see cref="ReflectingPropertyBag"/>.
        /// </summary>
        public static IPropertyBag ToPropertyBag(this object self, bool includeFields = false, bool includeMethods = false, bool includeNonPublic = false)
        {
            if (self is IPropertyBag propertyBag)
            {
                return propertyBag;
            }

            if (self is IPropertyBagConvertible convertible)
            {
                return convertible.ConvertToPropertyBag();
            }

            return new ReflectingPropertyBag(self, null, includeFields, includeMethods, includeNonPublic);
        }
    }
}
