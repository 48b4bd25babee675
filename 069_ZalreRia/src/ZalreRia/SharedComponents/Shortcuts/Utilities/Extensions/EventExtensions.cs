/*
 * Extension methods that invoke an event delegate only when it is non-null, so raising an event
 * with no subscribers does nothing.
 */
namespace ZalreRia.SharedComponents.Shortcuts.Utilities.Extensions
{
    using System;

    public static class EventExtensions
    {
        #region Public methods

        public static void Raise(this EventHandler eventHandler, object sender)
        {
            var localEventHandler = eventHandler;
            if (localEventHandler != null)
            {
                // The non-generic overload passes null as the event args, not EventArgs.Empty.
                localEventHandler(sender, null);
            }
        }

        public static void Raise<T>(this EventHandler<T> eventHandler, object sender, T args)
        {
            var localEventHandler = eventHandler;
            if (localEventHandler != null)
            {
                localEventHandler(sender, args);
            }
        }
        #endregion
    }           
}
