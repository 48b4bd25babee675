/*
 * Event arguments that carry one typed value, set by the constructor and writable afterwards.
 */
using System;

namespace Tobii.Cx.Popup.Common.Utilities
{
    public class ParameterizedEventArgs<T> : EventArgs
    {
        public ParameterizedEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
