/*
 * Presents an InteractionObject to the debugger as an array of its properties plus its string
 * form, and keeps the wrapped object itself out of the expandable view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Tobii.Interaction.Model.Debug
{
    internal class InteractionObjectDebuggerTypeProxy
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly InteractionObject _obj;

        public InteractionObjectDebuggerTypeProxy(InteractionObject obj)
        {
            _obj = obj;
        }

        public Property[] Properties
        {
            get
            {
                // The cast assumes Properties implements IList<Property>; any other collection
                // type throws InvalidCastException here.
                return Interaction.Model.Linq.ToArray<Property>((IList<Property>)_obj.Properties);
            }
        }

        [DebuggerDisplay("...")]
        public String Text
        {
            get { return _obj.ToString(); }
        }
    }
}
