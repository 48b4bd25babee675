using System;
using System.Linq;
using System.Reflection;

namespace Tobii.EyeX.Common.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Whether a value of this type can be assigned to the target type. A null type stands for
        /// the null value; a null target accepts anything.
        /// </summary>
        public static bool Is(this Type self, Type target)
        {
            if (target == null)
            {
                return true;
            }

            if (self == null)
            {
                return !target.IsValueType || Nullable.GetUnderlyingType(target) != null;
            }

            return target.IsAssignableFrom(self);
        }

        public static bool Is<T>(this Type self)
        {
            return self.Is(typeof(T));
        }

        public static T CreateInstance<T>(this Type self)
        {
            return (T)Activator.CreateInstance(self);
        }

        public static Attribute[] GetAttributes(this MemberInfo self, bool inherit)
        {
            return self.GetCustomAttributes(inherit).OfType<Attribute>().ToArray();
        }

        public static bool TryGetAttribute<TAttribute>(this MemberInfo self, out TAttribute attribute, bool inherit = false)
            where TAttribute : Attribute
        {
            attribute = self.GetCustomAttributes(typeof(TAttribute), inherit).OfType<TAttribute>().FirstOrDefault();
            return attribute != null;
        }

        public static bool HasAttribute<TAttribute>(this MemberInfo self, bool inherit = false)
            where TAttribute : Attribute
        {
            return self.IsDefined(typeof(TAttribute), inherit);
        }
    }
}
