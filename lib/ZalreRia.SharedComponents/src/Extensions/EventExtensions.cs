namespace ZalreRia.SharedComponents.Extensions
{
    using System;

    public static class EventExtensions
    {
        /// <summary>
        /// Raises the event with empty arguments if anyone listens.
        /// </summary>
        public static void Raise(this EventHandler eventHandler, object sender)
        {
            eventHandler?.Invoke(sender, System.EventArgs.Empty);
        }

        /// <summary>
        /// Raises the event with the given arguments if anyone listens.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> eventHandler, object sender, T args)
        {
            eventHandler?.Invoke(sender, args);
        }
    }
}
