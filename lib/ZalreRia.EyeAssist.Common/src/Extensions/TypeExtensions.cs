namespace ZalreRia.EyeAssist.Common.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class TypeExtensions
    {
        /// <summary>
        /// The values of the type's constants of type <typeparamref name="T"/>, in declaration order,
        /// with those of its base types when <paramref name="includeInherited"/>, less the
        /// <paramref name="excludedValues"/>; null when there are none.
        /// </summary>
        public static IEnumerable<T> GetConstFieldValues<T>(this Type type, bool includeInherited, params T[] excludedValues)
        {
            var flags = BindingFlags.Public | BindingFlags.Static | (includeInherited ? BindingFlags.FlattenHierarchy : BindingFlags.DeclaredOnly);
            var values = type.GetFields(flags)
                             .Where(field => field.IsLiteral && field.FieldType == typeof(T))
                             .Select(field => (T)field.GetRawConstantValue())
                             .Where(value => excludedValues == null || !excludedValues.Contains(value))
                             .ToList();
            return values.Count == 0 ? null : values;
        }
    }
}
