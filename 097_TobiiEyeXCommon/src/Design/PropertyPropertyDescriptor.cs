/*
 * Exposes a reflected property through the member descriptor, reading and writing it on whatever
 * component is passed in.
 */
namespace Tobii.EyeX.Common.Design
{
    using System;
    using System.Reflection;

    internal class PropertyPropertyDescriptor : MemberPropertyDescriptor
    {
        private readonly PropertyInfo _property;

        public PropertyPropertyDescriptor(PropertyInfo property)
            : base(property)
        {
            this._property = property;
        }

        public override Type PropertyType => this._property.PropertyType;

        public override object GetValue(object component)
        {
            return this._property.GetValue(component, null);
        }

        public override void SetValue(object component, object value)
        {
            this._property.SetValue(component, value, null);
            // Subscribers are notified only after the set succeeds; if the setter throws, no
            // change notification is raised.
            this.OnValueChanged(component, EventArgs.Empty);
        }
    }
}
