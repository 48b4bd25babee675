/*
 * Lets C# dynamic code read and write a property bag's entries as members. A read looks a property
 * up by name, and a value that is itself a property bag is returned through ToDynamic, so nested
 * bags chain as member access. A write updates an existing property, or otherwise goes through
 * IMutablePropertyBag to create one.
 */
using System.Dynamic;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.PropertyBag
{
    public class DynamicPropertyBag : DynamicObject
    {
        private readonly IPropertyBag _propertyBag;

        public DynamicPropertyBag(IPropertyBag propertyBag)
        {
            _propertyBag = propertyBag;
        }

        public DynamicPropertyBag(object sourceValue)
            : this(new ReflectingPropertyBag(sourceValue))
        {
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            IProperty property;
            if (_propertyBag.TryGetProperty(binder.Name, out property))
            {
                var propValue = property.Value;
                propValue.As<IPropertyBag>(propertyBag => propValue = propertyBag.ToDynamic());
                result = propValue;
                return true;
            }

            result = null;
            return false;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            IProperty property;
            if (!_propertyBag.TryGetProperty(binder.Name, out property))
            {
                // The new property takes the assigned value's runtime type, or object when the
                // value is null, so setting null first gives an object-typed property.
                _propertyBag.As<IMutablePropertyBag>(m => property = m.CreateProperty(binder.Name, value != null ? value.GetType() : typeof(object)));
            }
            // If no property was found or created, the dynamic binder sees failure.
            if (property == null)
                return false;

            property.Value = value;
            return true;
        }
    }
}
