using System;

namespace Tobii.QuavaRia.Client.Utilities
{
    /// <summary>
    /// Maps the service's enums to the client's own enums and back. The two sides may name their members
    /// differently, so a value maps to the member with the same number; a number the target does not
    /// define cannot be mapped.
    /// </summary>
    public static class EnumHelper
    {
        public static TTarget ConvertEnumToEnum<TSource, TTarget>(this TSource value)
            where TSource : struct, Enum
            where TTarget : struct, Enum
        {
            var target = Enum.ToObject(typeof(TTarget), Convert.ToInt64(value));
            if (!Enum.IsDefined(typeof(TTarget), target))
            {
                throw new ArgumentException(string.Format("{0}.{1} has no counterpart in {2}.", typeof(TSource).Name, value, typeof(TTarget).Name), "value");
            }

            return (TTarget)target;
        }
    }
}
