using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Common.PropertyBag
{
    /// <summary>
    /// Implements a simple mutable <see cref="IPropertyBag" /> which is empty by default.
    /// </summary>
    public class MutablePropertyBag : PropertyBagBase, IMutablePropertyBag
    {
        /// <summary>
        /// Initializes a new instance of <see cref="MutablePropertyBag"/> with the given properties.
        /// </summary>
        /// <param name="properties">A list of properties to initialize the bag with.</param>
        public MutablePropertyBag(IEnumerable<IProperty> properties = null)
            : base(properties)
        {
        }

        #region IMutablePropertyBag implementation

        /// <inheritdoc />
        public IProperty CreateProperty(string name, Type valueType, object[] attributes = null)
        {
            // The lock covers the check for the name and the cache rebuild together, so readers
            // never see a half-added property.
            lock (PropertiesLock)
            {
                var property = new BasicProperty(name, valueType, attributes);
                // Adding a name that is already present throws from the dictionary, and the bag
                // stays as it was.
                AddProperty(property);
                return property;
            }
        }

        /// <inheritdoc cref="CreateProperty(string,System.Type,object[])" />
        public IProperty CreateProperty(string name, Type valueType, object value, object[] attributes = null)
        {
            lock (PropertiesLock)
            {
                var property = new BasicProperty(name, valueType, attributes, value);
                AddProperty(property);
                return property;
            }
        }

        /// <summary>
        /// Copies the given properties into this bag, copying their values.
        /// Note that neither the source, nor the destination bags are locked, so this method must only be called when the caller knows
        /// that neither instance is currently being modified. Use atomic assignment when possible.
        /// </summary>
        /// <param name="sourceProperties">The source properties to copy.</param>
        public void CopyPropertiesUnsafe(IEnumerable<IProperty> sourceProperties)
        {
            foreach (var sourceProperty in sourceProperties)
            {
                var copiedValue = CopyPropertyValue(sourceProperty.Value);
                // Attributes are not carried over, so the copied properties start with none.
                var newProperty = new BasicProperty(sourceProperty.Name, sourceProperty.ValueType, null, copiedValue);
                // The cache is rebuilt once after the loop instead of once per property; a
                // duplicate name throws partway, leaving the earlier properties added but not yet
                // cached.
                AddPropertyInternal(newProperty);
            }

            CacheProperties();
        }

        private static object CopyPropertyValue(object value)
        {
            if (value == null)
            {
                return null;
            }

            // Boxed value types are returned as they are, since boxing already gave this reference
            // its own copy of the struct.
            if (value.GetType().IsValueType)
            {
                return value;
            }

            // Deep copy hooks are checked before the collection cases, so an object that is also a
            // list copies itself.
            var copyableValue = value as ICopyableObject;
            if (copyableValue != null)
            {
                return copyableValue.CreateDeepObjectCopy();
            }

            var bagPropertyValue = value as IPropertyBag;
            if (bagPropertyValue != null)
            {
                return bagPropertyValue.CreateDeepCopy();
            }

            if (value is string)
            {
                return value;
            }

            // The array copy is shallow, so reference elements are shared with the source.
            var array = value as Array;
            if (array != null)
            {
                var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                Array.Copy(array, arrayCopy, array.Length);
                return arrayCopy;
            }

            // Lists come back as object arrays, so the original list type is not kept.
            var list = value as IList;
            if (list != null)
            {
                var count = list.Count;
                var copy = new object[count];
                for (int i = 0; i < count; i++)
                {
                    copy[i] = CopyPropertyValue(list[i]);
                }
                return copy;
            }

            var enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                return enumerable.Cast<object>().Select(CopyPropertyValue).ToArray();
            }

            // Anything else is shared by reference with the source.
            return value;
        }

        #endregion

        #region IEditablePropertyBag implementation

        /// <inheritdoc />
        public bool Remove(string name)
        {
            lock (PropertiesLock)
            {
                IProperty propertyToRemove;
                if (TryGetProperty(name, out propertyToRemove))
                {
                    RemoveProperty(propertyToRemove);
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
