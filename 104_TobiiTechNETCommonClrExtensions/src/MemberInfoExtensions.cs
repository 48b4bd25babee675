using System;
using System.Reflection;

namespace Tobii.Tech.NETCommon.ClrExtensions {
    /// <summary>
    ///     Extension methods on reflected members that the callers use with this namespace.
    /// </summary>
    public static class MemberInfoExtensions {
        /// <summary>
        ///     Reads the first attribute of the given type; false and null when the member has none.
        /// </summary>
        public static bool TryGetAttribute<TAttribute>(this MemberInfo self, bool inherit, out TAttribute attribute)
            where TAttribute : Attribute {
            attribute = self.GetCustomAttribute<TAttribute>(inherit);
            return attribute != null;
        }
    }
}
