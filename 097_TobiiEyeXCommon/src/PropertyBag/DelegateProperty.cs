using System;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Common.PropertyBag
{
    /// <summary>
    /// Delegate property.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class DelegateProperty : PropertyBase
    {
        /// <summary>
        /// The getter is shared with CreateSetter, so every action-based write also invokes it.
        /// </summary>
        private readonly Func<Object> _getValue;
        /// <summary>
        /// Returns true when the value changed. Callers rely on this flag rather than comparing
        /// values themselves.
        /// </summary>
        private readonly Func<Object,Boolean> _setValue;
        /// <summary>
        /// When this is null, ValueType falls back to Object instead of calling the getter.
        /// </summary>
        private readonly Func<Type> _getType;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateProperty"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="getValue">Get value.</param>
        /// <param name="setValue">Set value.</param>
        /// <param name="getType">Optional.  Get the type without doing a get.  Since this could cause a performance hit, this is just an optimization.</param>
        /// <param name="attributes">Optional attributes.</param>
        public DelegateProperty(String name, Func<Object> getValue, Func<Object, Boolean> setValue, Func<Type> getType = null, Object[] attributes = null) :
            base(name, attributes)
        {
            this._getValue = getValue;
            this._setValue = setValue;
            _getType = getType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateProperty"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="getValue">Get value.</param>
        /// <param name="setValue">Set value.</param>
        /// <param name="getType">Optional.  Get the type without doing a get.  Since this could cause a performance hit, this is just an optimization.</param>
        /// <param name="attributes">Optional attributes.</param>
        public DelegateProperty(String name, Func<Object> getValue, Action<Object> setValue, Func<Type> getType = null, Object[] attributes = null)
            : this(name, getValue, CreateSetter(getValue, setValue), getType, attributes)
        {}

        /// <summary>
        /// Value type is Object unless a type getter was supplied.
        /// </summary>
        public override Type ValueType { get { return _getType == null ? typeof(Object) : _getType(); } }

        /// <summary>
        /// Gets the underlying value.
        /// </summary>
        /// <returns>The underlying value.</returns>
        protected override Object GetValue()
        {
            return this._getValue();
        }

        /// <summary>
        /// Sets the underlying value.
        /// </summary>
        /// <returns><c>true</c> if value changed, otherwise <c>false</c>.</returns>
        /// <param name="value">Value.</param>
        protected override Boolean SetValue(Object value)
        {
            return this._setValue(value);
        }

        /// <summary>
        /// Wraps an action-only setter so it reports a change. Reading the current value before
        /// every write costs one extra getter call per set.
        /// </summary>
        private static Func<Object, Boolean> CreateSetter(Func<Object> getValue, Action<Object> setValue)
        {
            return (value) =>
            {
                // Compares with SafeEquals rather than Equals, so a null current value can be
                // compared without calling a method on null. When the value is equal, the setter
                // is skipped entirely and false is returned.
                if (getValue().SafeEquals(value))
                    return false;

                // The write happens only after the comparison, so the returned flag always
                // describes this call's own write.
                setValue(value);
                return true;
            };
        }
    }
}
