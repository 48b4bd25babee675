using System;

namespace Tobii.Configuration.Common.Utils
{
    /// <summary>
    ///     Class to pass generic arguments throug an event.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public GenericEventArgs(T arg)
        {
            // Argument is fixed here; the private setter is not used anywhere else in this class.
            Argument = arg;
        }
        
        /// <summary>
        ///     Gets the argument
        /// </summary>
        public T Argument { get; private set; }
    }
}
