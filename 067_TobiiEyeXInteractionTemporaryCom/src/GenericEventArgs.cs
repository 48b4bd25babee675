/*
 * Event arguments that carry one value of any type, set at construction.
 */
namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;

    public class GenericEventArgs<T>: EventArgs
    {
        public T Value { get; private set; }

        public GenericEventArgs(T val)
        {
            this.Value = val;
        }
    }
}
