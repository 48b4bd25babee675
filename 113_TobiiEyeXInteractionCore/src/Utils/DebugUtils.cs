/*
 * Builds a one-line dump of an object's public instance properties as name:value pairs, e.g.
 * "Name:pad Count:3 ". Properties whose value is null, or whose text is empty or whitespace, are
 * left out.
 */
using System;
using System.Reflection;
using System.Text;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public static class DebugUtils
    {
        /// <summary>
        /// The buffer is reused and cleared at the start of each call; each pair ends with a space,
        /// so a non-empty result has a trailing one.
        /// </summary>
        private static readonly StringBuilder StringBuilder = new StringBuilder(512);

         public static string GenerateNullCollapsedPropertyInfo(object instance)
        {
            StringBuilder.Clear();

            var type = instance.GetType();
            PropertyInfo[] propertyInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                object value = propertyInfo.GetValue(instance);
                if (value != null)
                {
                    string valueString = value.ToString();
                    if (!string.IsNullOrWhiteSpace(valueString))
                    {
                        StringBuilder.Append(String.Format("{0}:{1} ", propertyInfo.Name, valueString));
                    }
                } 
            }

            return StringBuilder.ToString();
        }
    }
}
