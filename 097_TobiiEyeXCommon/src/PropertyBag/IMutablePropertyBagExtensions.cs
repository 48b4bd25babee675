/*
 * Extension methods that create properties on a mutable bag. The value overloads funnel into the
 * typed overload, which checks the value's type, creates the property through the bag's own
 * CreateProperty(name, type, attributes) and then assigns the value.
 */
using System;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.PropertyBag
{
    /// <summary>
    /// Defines extension methods for IMutablePropertyBag.
    /// </summary>
    public static class IMutablePropertyBagExtensions
    {
        public static IProperty CreateProperty(this IMutablePropertyBag self, string name, object value, Type valueType, object[] attributes = null)
        {
            Type valueTypeInUse = value.SafeGetType();
            // The check runs before the property is created, so a rejected value leaves the bag
            // unchanged.
            if (!valueTypeInUse.Is(valueType))
            {
                throw new InvalidPropertyTypeException(valueType, valueTypeInUse);
            }

            var property = self.CreateProperty(name, valueType, attributes);
            property.Value = value;
            return property;
        }

        public static IProperty CreateProperty(this IMutablePropertyBag self, string name, object value, params object[] attributes)
        {
            // Declares the property with the type SafeGetType reports for the value itself.
            return CreateProperty(self, name, value, value.SafeGetType(), attributes);
        }

        public static IProperty CreateProperty(this IMutablePropertyBag self, string name)
        {
            return self.CreateProperty(name, typeof(object));
        }

        public static IProperty GetOrCreateProperty(this IMutablePropertyBag self, string name)
        {
            IProperty property;
            // An existing property is returned as is, whatever its type; only a missing name gets
            // a new object-typed property.
            return self.TryGetProperty(name, out property)
                       ? property
                       : self.CreateProperty(name, typeof(object));
        }
    }
}
