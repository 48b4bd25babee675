/*
 * Presents an interaction object and a single property in forms a debugger can browse, while
 * DebuggerBrowsable Never hides the wrapped instance from the view. Properties is copied into an
 * array so it expands as a list, and DebugBox only holds one value.
 */
using System.Diagnostics;
using System.Linq;
using Tobii.EyeX.Client;

namespace Tobii.EyeX.Client.Debug
{
    internal class InteractionObjectDebuggerTypeProxy
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly InteractionObject _obj;

        public InteractionObjectDebuggerTypeProxy(InteractionObject obj)
        {
            _obj = obj;
        }

        public Property[] Properties => _obj.Properties.ToArray();

        [DebuggerDisplay("...")]
        public string Text => _obj.ToString();
    }

    internal class PropertyDebuggerTypeProxy
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Property _property;

        public PropertyDebuggerTypeProxy(Property property)
        {
            _property = property;
        }

        public object Value
        {
            get
            {
                object value = _property.Value;
                // Strings are enumerable over their characters, so this check comes first to keep
                // text shown as text rather than as a char array.
                if (value is string)
                {
                    return value;
                }

                if (value is System.Collections.IEnumerable iValue)
                {
                    return iValue.Cast<object>().ToArray();
                }

                return value;
            }
        }

        [DebuggerDisplay("...")]
        public string Text => _property.Value.ToString();
    }

    internal class DebugBox
    {
        public DebugBox(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
