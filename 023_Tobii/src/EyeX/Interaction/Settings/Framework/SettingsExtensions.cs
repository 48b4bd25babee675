/*
 * Reads the ConstraintAttribute instances applied to a type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public static class SettingsExtensions
    {
        /// <summary>
        ///     Gets constraint attributes.
        /// </summary>
        public static IList<ConstraintAttribute> GetConstraintAttributes(this System.Type @this)
        {
            // The result is copied into a new list, which is empty when the type carries no such
            // attribute.
            return @this.GetCustomAttributes<ConstraintAttribute>().ToList();
        }
    }
}
