/*
 * Converts a property's stored value to a requested type, with special handling for enums, and
 * checks a property's attributes for the volatile marker.
 */
using System;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.PropertyBag
{
    public static class IPropertyExtensions
    {
        public static object GetConvertedValue(this IProperty self, Type targetType)
        {
            var value = self.Value;

            if (value.Is(targetType))
            {
                return value;
            }

            if (targetType.IsEnum && value is string)
            {
                // Enum names match case-insensitively, so "red" and "RED" both parse to a member
                // named Red; an unknown name throws ArgumentException.
                return Enum.Parse(targetType, (string) value, true);
            }

            // An int is turned into the enum member with that underlying value.
            if (targetType.IsEnum && value is int)
            {
                return Enum.ToObject(targetType, (int) value);
            }

            // Other cases fall back to Convert.ChangeType, which throws when the value can't be
            // converted, for example a non-numeric string to int.
            return Convert.ChangeType(self.Value, targetType);
        }

        public static TValue GetConvertedValue<TValue>(this IProperty self)
        {
            return (TValue) self.GetConvertedValue(typeof (TValue));
        }


        public static bool IsVolatile(this IProperty self)
        {
            foreach (var attribute in self.Attributes)
            {
                // Attributes must equal "volatile" exactly, including case.
                if ("volatile".Equals(attribute))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
