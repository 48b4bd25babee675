using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Base class for interaction objects, exposing their properties as a mutable property bag.
    /// </summary>
    public abstract class InteractionObjectBase
        : IMutablePropertyBag
    {
        /// <summary> Properties defined by the object type.</summary>
        protected Dictionary<string, IProperty> Properties;

        /// <summary> Extra properties created at run time. </summary>
        protected Dictionary<string, IProperty> ExtraProperties;

        /// <summary>
        /// Ensure that the properties are created and returns the created properties.
        /// </summary>
        /// <returns>Created properties.</returns>
        protected abstract Dictionary<string, IProperty> EnsureTypeProperties();

        /// <summary>
        /// Gets the names of the properties.
        /// </summary>
        /// <value>The property names.</value>
        public IEnumerable<string> PropertyNames
        {
            // Type properties are created lazily on first access and never rebuilt afterwards.
            get
            {
                if (Properties == null)
                {
                    EnsureProperties();
                }

                var result = Properties.Keys.AsEnumerable();

                if (ExtraProperties != null)
                {
                    // Type properties are listed first, then extras, which matches the order of
                    // GetProperties.
                    result = result.Concat(ExtraProperties.Keys);
                }

                return result;
            }
        }

        /// <summary>
        /// Lock object used when creating the property dictionaries.
        /// </summary>
        protected object PropertiesLock = new object();

        /// <summary>
        /// Lock object returned by GetObjectLock.
        /// </summary>
        protected object ObjectLock = new object();

        /// <summary>
        /// Base constructor.
        /// </summary>
        protected InteractionObjectBase()
        {

        }

        /// <summary>
        /// Tries to get a property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="property">The property.</param>
        /// <returns>Returns true if the property was found, false otherwise</returns>
        public bool TryGetProperty(string name, out IProperty property)
        {
            if (Properties == null)
            {
                EnsureProperties();
            }
            // Type properties take precedence; an extra with the same name is never returned by
            // this lookup.
            if (Properties.TryGetValue(name, out property))
            {
                return true;
            }

            return ExtraProperties != null && ExtraProperties.TryGetValue(name, out property);
        }

        /// <summary>
        /// Gets all the properties.
        /// </summary>
        /// <returns>The properties.</returns>
        public IProperty[] GetProperties()
        {
            if (Properties == null)
            {
                EnsureProperties();
            }

            IEnumerable<IProperty> result = Properties.Values.AsEnumerable();

            if (ExtraProperties != null)
            {
                result = result.Concat(ExtraProperties.Values);
            }

            // The result is a fresh array, so callers can hold it while properties are added
            // later.
            return result.ToArray();
        }

        /// <summary>
        /// Creates a new property.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="valueType">The type of the value.</param>
        /// <param name="attributes">Attributes for the property</param>
        /// <returns>The created property.</returns>
        public IProperty CreateProperty(string name, System.Type valueType, object[] attributes = null)
        {
            return CreateProperty(name, valueType, null, attributes);
        }

        /// <summary>
        /// Creates a new property and sets it value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="valueType">The type of the value.</param>
        /// <param name="value">Value for the property.</param>
        /// <param name="attributes">Attributes for the property</param>
        /// <returns>The created property.</returns>
        public IProperty CreateProperty(string name, System.Type valueType, object value, object[] attributes = null)
        {
            // The property is built outside the lock; only the dictionary change needs it.
            var property = new BasicProperty(name, valueType, attributes, value);
            lock (PropertiesLock)
            {
                if (ExtraProperties == null)
                {
                    ExtraProperties = new Dictionary<string, IProperty> { { property.Name, property } };
                }
                else
                {
                    // Add throws on a duplicate name, so a name already present as an extra cannot
                    // be created twice. The check covers extras only, so a name matching a type
                    // property is accepted.
                    ExtraProperties.Add(property.Name, property);
                }
            }
            return property;
        }

        private void EnsureProperties()
        {
            lock (PropertiesLock)
            {
                // Checked again inside the lock so two threads racing past the outer check build
                // the type properties only once.
                if (Properties == null)
                {
                    Properties = EnsureTypeProperties();
                }
            }
        }

        /// <summary>
        /// Gets the object's lock.
        /// </summary>
        /// <returns>Lock object.</returns>
        public object GetObjectLock()
        {
            return ObjectLock;
        }

        /// <summary>Copies a property</summary>
        /// <param name="property">Property to copy.</param>
        /// <returns>Returns a copy of input property.</returns>
        protected static BasicProperty CopyProperty(IProperty property)
        {
            // Attributes are not passed on, so the copied property gets the BasicProperty default
            // for them.
            return new BasicProperty(property.Name, property.ValueType, CopyPropertyValue(property.Value, property.ValueType));
        }

        private static object CopyPropertyValue(object value, System.Type valueType)
        {
            if (value == null)
            {
                return null;
            }
            // Value types are copied by the boxed assignment itself.
            if (valueType.IsValueType) // Covers also primitive types
            {
                return value;
            }
            // Checked before IPropertyBag so objects with their own deep copy use it.
            if (value is ICopyableObject) // Covers PropertyBags and Interactions
            {
                return ((ICopyableObject)value).CreateDeepObjectCopy();
            }
            if (value is IPropertyBag) // Covers other property bags
            {
                return ((IPropertyBag)value).CreateDeepCopy();
            }
            if (value is string) // Covers string, cast not needed as for value types
            {
                return value;
            }
            // The array copy is shallow: reference-type elements are shared with the original.
            if (value is System.Array) // Covers arrays
            {
                System.Array valueArray = (System.Array)value;
                System.Array valueClone = System.Array.CreateInstance(valueArray.GetType().GetElementType(), valueArray.Length);
                System.Array.Copy(valueArray, valueClone, valueArray.Length);
                return valueClone;
            }
            // Lists come back as object arrays, not their original list type. A null element is
            // copied as null.
            if (value is System.Collections.IList) // Covers lists
            {
                var list = (System.Collections.IList)value;
                var listCopy = new object[list.Count];
                for (int ix = 0, count = list.Count; ix < count; ix++)
                {
                    listCopy[ix] = list[ix] == null ? null : CopyPropertyValue(list[ix], list[ix].GetType());
                }
                return listCopy;
            }
            if (value is System.Collections.IEnumerable) // Covers other enumerable collections
            {
                var enumerable = (System.Collections.IEnumerable)value;
                // Other enumerables are also turned into object arrays, and each element is copied
                // by its runtime type.
                return enumerable.Cast<object>().Select(obj => obj == null ? null : CopyPropertyValue(obj, obj.GetType())).ToArray();
            }
            return value; // Other types are returned as is
        }

        /// <summary>Creates new bags for each extra property and 
        /// copies them</summary>
        /// <param name="destination">Property bag where the 
        /// properties are to be copied to.</param>
        protected void CopyExtraProperties(ref InteractionObjectBase destination)
        {
            if (ExtraProperties != null)
            {
                // The destination's extras are replaced, not merged, so any it had before are
                // lost.
                destination.ExtraProperties = new Dictionary<string, IProperty>();
                foreach (var pair in ExtraProperties)
                {
                    destination.ExtraProperties.Add(pair.Key, CopyProperty(pair.Value));
                }
            }
        }
    }
}
