namespace ZalreRia.SharedComponents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class TypeExtensions
    {
        /// <summary>
        /// The values of the public constants of type <typeparamref name="T"/> that
        /// <paramref name="type"/> declares (with <paramref name="includeInherited"/> also those of
        /// its base classes), keeping only values that start with <paramref name="prefix"/> when
        /// it is given. Null when there are none.
        /// </summary>
        public static IEnumerable<T> GetConstFieldValues<T>(this Type type, bool includeInherited, string prefix = null)
        {
            var flags = BindingFlags.Public | BindingFlags.Static | (includeInherited ? BindingFlags.FlattenHierarchy : BindingFlags.DeclaredOnly);
            var values = type.GetFields(flags)
                .Where(field => field.IsLiteral && !field.IsInitOnly && field.FieldType == typeof(T))
                .Select(field => (T)field.GetRawConstantValue())
                .Where(value => prefix == null || (value != null && value.ToString().StartsWith(prefix, StringComparison.Ordinal)))
                .ToList();

            return values.Count == 0 ? null : values;
        }
    }
}
