using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public static class SettingsUtils
    {
        /// <summary>
        ///     Lists all property names in a type, recursively.
        /// </summary>
        /// <param name="type">The type to inspect. Will inspect nested structures as well.</param>
        /// <param name="startScope">The prefix of the generated keys.</param>
        public static IDictionary<string, PropertyInfo> ListAllPropertyNamesRecursive(Type type, string startScope)
        {
            var result = new Dictionary<string, PropertyInfo>();
            var properties = type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);

            foreach (var property in properties)
            {
                BuildPropertyKeyList(property, startScope, result);
            }
            return result;
        }

        /// <summary>
        ///     Builds the key of the setting a property expression names, e.g. x =&gt; x.Pointers.Enabled
        ///     gives "GX.Pointers.Enabled", the key SettingsStructure gives that setting.
        /// </summary>
        public static string BuildSettingKeyFromExpression<T>(Expression<Func<IUserSettings, T>> property)
        {
            var names = new Stack<string>();
            var member = property.Body as MemberExpression;
            while (member != null)
            {
                names.Push(member.Member.Name);
                member = member.Expression as MemberExpression;
            }
            return "GX." + string.Join(".", names);
        }


        private static void BuildPropertyKeyList(PropertyInfo property, string scope, IDictionary<string, PropertyInfo> result)
        {
            var newScope = scope + "." + property.Name;
            // Types whose namespace starts with System, and enums, count as leaves. Other types
            // are expanded. Two properties with the same resulting key make Add throw.
            if (property.PropertyType.Namespace.StartsWith("System", StringComparison.OrdinalIgnoreCase) || property.PropertyType.IsEnum)
            {
                result.Add(newScope, property);
            }
            else
            {
                var childProperties = property.PropertyType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
                foreach (var childProperty in childProperties)
                {
                    BuildPropertyKeyList(childProperty, newScope, result);
                }
            }
        }
    }
}
