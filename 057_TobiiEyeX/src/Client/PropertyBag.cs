/*
 * Wraps a native property bag handle and copies data between it and ordinary CLR objects by
 * reflection. Populate writes an object's public instance fields and readable properties into the
 * bag, each set by member name. PopulateObject does the reverse, reading each bag entry into a
 * matching field or property of an existing object and converting values through
 * Property.GetValueAs, which recurses back here for nested bags.
 */
using System;
using System.Reflection;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.PropertyBag.Debug;
using Tobii.EyeX.Common.Utils;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Client
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    [System.Diagnostics.DebuggerTypeProxy(typeof(PropertyBagDebuggerTypeProxy))]
    public class PropertyBag : InteractionObject, IMutablePropertyBag
    {
        internal PropertyBag(Context context, IntPtr hPropertyBag)
            : base(context, hPropertyBag, true)
        {
        }

        public PropertyBagType PropertyBagType
        {
            get
            {
                PropertyBagType result;
                EyeX.GetPropertyBagType(this, out result).Validate();
                return result;
            }
        }

        /// <summary>
        /// A null source leaves the bag unchanged; fields are written before properties, each value
        /// passing through the Property setter's type rules.
        /// </summary>
        public void Populate(object source)
        {
            if (source == null) return;
            var type = source.GetType();
            var flags = BindingFlags.Instance | BindingFlags.Public;
            foreach (var field in type.GetFields(flags))
            {
                this.SetPropertyValue(field.Name, field.GetValue(source));
            }

            foreach (var prop in type.GetProperties(flags))
            {
                // Indexers are skipped because GetValue with no index arguments cannot read them;
                // write-only properties are skipped too.
                if (!prop.CanRead || prop.GetIndexParameters().Length > 0) continue;
                this.SetPropertyValue(prop.Name, prop.GetValue(source, null));
            }
        }

        /// <summary>
        /// A field of the entry's exact name is preferred over a property of that name, and entries
        /// that match neither are ignored.
        /// </summary>
        public void PopulateObject(object target)
        {
            var type = target.GetType();
            foreach (var property in Properties)
            {
                var field = type.GetField(property.Name);
                if (field != null)
                {
                    var value = property.GetValueAs(field.FieldType);
                    field.SetValue(target, value);
                }
                else
                {
                    var prop = type.GetProperty(property.Name);
                    if (prop != null)
                    {
                        var value = property.GetValueAs(prop.PropertyType);
                        prop.SetValue(target, value, null);
                    }
                }
            }
        }
    }
}
