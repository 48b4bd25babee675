using System.Collections;
using System.Diagnostics;
using System.Linq;

namespace Tobii.EyeX.Common.PropertyBag.Debug
{
    /// <summary>
    /// Debugger view for a single property that flattens list-like values.
    /// </summary>
    public class PropertyDebuggerTypeProxy
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IProperty _property;

        public PropertyDebuggerTypeProxy(IProperty property)
        {
            _property = property;
        }

        public object Value
        {
            get
            {
                // Read once so the type checks and the result all see the same value.
                object value = _property.Value;

                // Strings are IEnumerable too so need to handle them separately.
                if (value is string)
                {
                    return value;
                }

                // Expand enumerable values into an array for easier inspection.
                if (value is IEnumerable valueEnumerable)
                {
                    // Every element is boxed as object, so value-type sequences display too; a
                    // null value falls through unchanged.
                    return valueEnumerable.Cast<object>().ToArray();
                }

                return value;
            }
        }
    }
}
