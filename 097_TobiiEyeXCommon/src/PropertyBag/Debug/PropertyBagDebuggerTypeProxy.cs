/*
 * Gives the debugger a view of a property bag: its properties as an array and its JSON text, both
 * rebuilt from the bag on each read.
 */
using System.Diagnostics;
using System.Linq;

namespace Tobii.EyeX.Common.PropertyBag.Debug
{
    public class PropertyBagDebuggerTypeProxy
    {
        /// <summary>
        /// Hidden so the debugger lists only the derived views.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPropertyBag _bag;

        public PropertyBagDebuggerTypeProxy(IPropertyBag bag)
        {
            _bag = bag;
        }

        public IProperty[] Properties
        {
            get { return _bag.GetProperties().ToArray(); }
        }

        [DebuggerDisplay("...")]
        public string Text
        {
            get { return _bag.ToJson(true, false, null).ToString(); }
        }
    }
}
