/*
 * Shapes a Property's value for the debugger. Strings are shown as they are, other enumerables are
 * copied into object arrays so their items can be expanded, and any other value is returned
 * unchanged.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace Tobii.Interaction.Model.Debug
{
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
                var value = _property.Value;

                // A string is also IEnumerable, so this check has to come first, or the text would
                // be expanded into single characters.
                if (value is string)
                {
                    return value;
                }

                var enumerable = value as IEnumerable;
                if (enumerable != null)
                {
                    return Interaction.Model.Linq.ToArray(Interaction.Model.Linq.Cast<object>(enumerable));
                }

                return value;
            }
        }

        [DebuggerDisplay("...")]
        public String Text
        {
            get { return _property.Value.ToString(); }
        }
    }
}
