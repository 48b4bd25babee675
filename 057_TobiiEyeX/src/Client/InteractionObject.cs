using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tobii.EyeX.Client.Debug;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Client;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Base class for other EyeX Client API object types.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{GetType().Name}@[{GetHandleAsHexString()}]")]
    [System.Diagnostics.DebuggerTypeProxy(typeof(InteractionObjectDebuggerTypeProxy))]
    public abstract class InteractionObject : HandleWrapper, IInteractionObject
    {
        /// <summary>
        /// An empty handle is only logged, not rejected, so a wrapper can exist with no native
        /// object behind it.
        /// </summary>
        protected InteractionObject(Context context, IntPtr handle, bool shouldReleaseHandle = true)
            : base(handle)
        {
            if (Handle == IntPtr.Zero)
            {
                var message = string.Format("Interaction object has created with an empty handle: {0}", GetType());
                Interop.EyeX.WriteLogMessage(LogLevel.Error, "InteractionObject", message);
            }

            Context = context;
            // When false, the handle belongs to someone else and this wrapper never releases it.
            this._shouldReleaseHandle = shouldReleaseHandle;
        }

        /// <summary>
        /// Get context
        /// </summary>
        public Context Context { get; private set; }

        /// <summary>
        /// Get the type of the interaction object.
        /// </summary>
        public InteractionObjectType ObjectType
        {
            get
            {
                // Each read is a native call; nothing is cached.
                InteropHelper.Validate(Interop.EyeX.GetObjectType(this, out var objectType));
                return objectType;
            }
        }

        /// <summary>
        /// Gets the in-language unique string value which can be used to distinguish different object types.
        /// </summary>
        public string ObjectTypeName
        {
            get
            {
                return this.GetString(Interop.EyeX.GetObjectTypeName);
            }
        }

        public IEnumerable<string> PropertyNames
        {
            get
            {
                // Builds a new Property wrapper for every property just to read its name.
                return Properties.Select(property => property.Name);
            }
        }

        public Property[] Properties
        {
            get { return this.GetObjects(Interop.EyeX.GetProperties, hProperty => new Property(Context, hProperty)); }
        }

        /// <summary>
        /// Create new property. Property is created detached from any object.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <returns>Property aggregated in InteractionObject</returns>
        public Property CreateProperty(string name)
        {
            IntPtr hProperty;
            // The property is created on this object's native handle and returned as a new
            // wrapper.
            InteropHelper.Validate(Interop.EyeX.CreateProperty(this, out hProperty, name));
            return new Property(Context, hProperty);
        }

        /// <summary>
        /// Try to get property by name, if property exists then <see cref="property"/> will contain value
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="property">Property to be assigned along with value</param>
        /// <returns>True if property with given name exist, false otherwise</returns>
        public bool TryGetProperty(string name, out Property property)
        {
            property = null;
            IntPtr hProperty;
            // NotFound is treated as a normal false result; any other failing code still throws.
            if (!InteropHelper.Validate(Interop.EyeX.GetProperty(this, out hProperty, name), ResultCode.NotFound))
                return false;

            property = new Property(Context, hProperty);
            return true;
        }

        /// <summary>
        /// Get property by name or create one if it doesn't exist
        /// </summary>
        /// <param name="name">Property name</param>
        /// <returns>Property object</returns>
        public Property GetOrCreateProperty(string name)
        {
            Property value;

            // Two native calls: a lookup, then a create only when the name is missing.
            if (!TryGetProperty(name, out value))
            {
                value = CreateProperty(name);
            }

            return value;
        }

        /// <summary>
        /// Try get property value
        /// </summary>
        /// <typeparam name="TValue">Property value type</typeparam>
        /// <param name="name">Property name</param>
        /// <param name="value">Property value</param>
        /// <returns>True if property exist, false otherwise</returns>
        public bool TryGetPropertyValue<TValue>(string name, out TValue value)
        {
            Property property;
            if (!TryGetProperty(name, out property))
            {
                value = default(TValue);
                return false;
            }

            value = property.GetValueAs<TValue>();
            return true;
        }

        /// <summary>
        /// Get property value
        /// </summary>
        /// <typeparam name="TValue">Property value type</typeparam>
        /// <param name="name">Property name</param>
        /// <returns>Property value</returns>
        public TValue GetPropertyValue<TValue>(string name)
        {
            // A missing property returns default(TValue) instead of throwing, so a missing
            // property and a stored default value look the same.
            TValue result;
            TryGetPropertyValue(name, out result);
            return result;
        }

        /// <summary>
        /// Set property value by creating property if doesn't exist
        /// </summary>
        /// <typeparam name="TValue">Property value type</typeparam>
        /// <param name="name">Property name</param>
        /// <param name="value">Property value to be assigned</param>
        public void SetPropertyValue<TValue>(string name, TValue value)
        {
            GetOrCreateProperty(name).Value = value;
        }

        /// <summary>
        /// String representation of <see cref="InteractionObject"/>
        /// </summary>
        public override string ToString()
        {
            // 512 is passed as the buffer size for the formatted text.
            return this.GetString(Interop.EyeX.FormatObjectAsText, 512);
        }

        #region Native method overrides

        protected override void ReleaseNativeObject(IntPtr nativeHandle)
        {
            // A borrowed handle is not released here; its owner releases it.
            if(!this._shouldReleaseHandle)
                return;

            if (nativeHandle == IntPtr.Zero)
            {
                var message = string.Format("Interaction object has an empty handle: {0}", GetType());
                Interop.EyeX.WriteLogMessage(LogLevel.Error, "InteractionObject", message);
                return;
            }

            // Passed by ref so the native call can clear the local copy of the handle.
            Interop.EyeX.ReleaseObject(ref nativeHandle);
        }

        #endregion

        public object GetObjectLock()
        {
            return this._objectLock;
        }

        private readonly object _objectLock = new object();
        private readonly bool _shouldReleaseHandle;

        #region IMutablePropertyBag

        public bool TryGetProperty(string name, out IProperty property)
        {
            Property propertyWrapper;

            if (TryGetProperty(name, out propertyWrapper))
            {
                property = propertyWrapper;
                return true;
            }
            else
            {
                property = null;
                return false;
            }
        }

        public IProperty[] GetProperties()
        {
            return Properties;
        }

        public IProperty CreateProperty(string name, Type valueType, object[] attributes = null)
        {
            // The value type and attributes are ignored; the native property takes its type from
            // the first value assigned.
            return CreateProperty(name); // no custom attributes supported
        }

        /// <summary>
        /// Copies all properties and values to target <see cref="IMutablePropertyBag"/>.
        /// </summary>
        /// <param name="sourceBag">Source property bag</param>
        /// <remarks>Properties that are marked with volatile attribute will not be copied.</remarks>
        public void CopyPropertiesFrom(IPropertyBag sourceBag)
        {
            foreach (var sourceProperty in sourceBag.GetProperties())
            {
                //skip volatile properties
                if (sourceProperty.IsVolatile())
                {
                    continue;
                }

                Property targetProperty;
                if (!TryGetProperty(sourceProperty.Name, out targetProperty))
                {
                    // A newly created target has nothing to protect, so the value is always
                    // copied; existing targets must pass CanCopyProperty.
                    targetProperty = (Property)CreateProperty(sourceProperty.Name, null, null);
                }
                else if (!CanCopyProperty(targetProperty, sourceProperty))
                {
                    continue;
                }

                targetProperty.Value = sourceProperty.Value;
            }
        }

        #endregion

        public void CopyContentFrom(IInteractionObject sourceObject)
        {
            // Runs before the property copy so that subclass-created sub-objects exist first;
            // derived overrides cast the source to their own type.
            CopyContentFromManually(sourceObject);
            CopyPropertiesFrom(sourceObject);
        }

        protected virtual void CopyContentFromManually(IInteractionObject sourceObject)
        {
            // do nothing
        }

        /// <summary>
        /// Returning false keeps the existing target value.
        /// </summary>
        protected virtual bool CanCopyProperty(Property targetProperty, IProperty sourceProperty)
        {
            //do not override property already set by user. Some objects override this method, and clone only auto-created properties.
            return targetProperty.IsManuallyCloned == false;
        }

        private Property CreatePropertyWrapper(IntPtr hProperty)
        {
            return new Property(Context, hProperty);
        }
    }
}
