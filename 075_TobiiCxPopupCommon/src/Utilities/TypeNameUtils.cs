using System;
using System.Linq;
using System.Reflection;
using Tobii.Cx.Popup.Common.Logging;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public static class TypeNameUtils
    {
        /// <summary>
        /// Safely finds the type for the specified name. If the normal call to
        /// Type.GetType fails, the method reattempts using a matching assembly
        /// from the current appdomain.
        /// </summary>
        /// <param name="typeName">The fully qualified name of the type to find.</param>
        /// <returns>
        /// An object representing the type with the specified name.
        /// </returns>
        public static Type FindType(string typeName)
        {
            Type type = null;
            try
            {
                type = Type.GetType(GetTypeAndAssemblyDisplayName(typeName));
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }

            if (type == null)
            {
                try
                {
                    var asmToFind = new AssemblyName(GetAssemblyName(typeName));
                    Assembly asm =
                        AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name.Equals(asmToFind.Name));
                    if (asm != null)
                    {
                        type = Type.GetType(ReplaceAssemblyName(typeName, asm.GetName().FullName));
                    }
                }
                catch (Exception ex)
                {
                    Log.WarnFormat(ex, "Error getting type '{0}' from assembly located in current appdomain.", typeName);
                }
            }

            if (type == null)
            {
                // Ok try one last time and let it fail
                type = Type.GetType(typeName);
            }

            return type;
        }

        /// <summary>
        /// Retrieves the assembly name from the fully qualified type name.
        /// </summary>
        /// <param name="typeName">The fully qualified name.</param>
        /// <returns>The assembly name.</returns>
        public static string GetAssemblyName(string typeName)
        {
            if (typeName == null)
                throw new ArgumentNullException("typeName");
            if (typeName.IndexOf(',') > -1)
                return typeName.Substring(typeName.IndexOf(',') + 1).Trim();
            return null;
        }
        /// <summary>
        /// Retrieves the type name from the fully qualified type name.
        /// </summary>
        /// <param name="typeName">The fully qualified name.</param>
        /// <returns>The type name.</returns>
        public static string GetTypeName(string typeName)
        {
            if (typeName == null)
                throw new ArgumentNullException("typeName");
            if (typeName.IndexOf(',') > -1)
                return typeName.Substring(0, typeName.IndexOf(',')).Trim();
            return typeName;
        }

        /// <summary>
        /// Builds a fully qualified display name for the specified type including
        /// strong name but excluding version, culture, public key token etc.
        /// </summary>
        /// <param name="typeName">The fully qualified name to convert.</param>
        /// <returns>The new fully qualified name.</returns>
        public static string GetTypeAndAssemblyDisplayName(string typeName)
        {
            var asmName = new AssemblyName(GetAssemblyName(typeName));
            return string.Format("{0}, {1}", GetTypeName(typeName), asmName.Name);
        }

        /// <summary>
        /// Replace the assembly name in the fully qualified type name.
        /// </summary>
        /// <param name="typeName">The fully qualified name.</param>
        /// <param name="newAssemblyName">New assembly name.</param>
        /// <returns>The new fully qualified name.</returns>
        public static string ReplaceAssemblyName(string typeName, string newAssemblyName)
        {
            return string.Format("{0}, {1}", GetTypeName(typeName), newAssemblyName);
        }
    }
}
