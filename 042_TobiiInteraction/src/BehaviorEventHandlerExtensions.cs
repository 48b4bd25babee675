/*
 * Typed wrappers that register and unregister keyed handlers in a behavior's event store, each
 * pairing a fixed event token with the matching argument type. Add and remove for one event must
 * use the same token string and the same key object, so a handler added under one key can only be
 * removed by passing that key again. Activatable events use inline string tokens. Gaze-aware and
 * pannable events use the public constants that their behavior classes also pass to RaiseEvent, so
 * subscribers and raiser share one name.
 */
using System;

namespace Tobii.Interaction
{
    public static class BehaviorEventHandlerExtensions
    {
        #region ActivatableBehavior

        public static void AddActivatedEventHandler(this ActivatableBehavior behavior, object key, Action<BehaviorEventArgs> handler)
        {
            // RemoveActivatedEventHandler looks up this same literal token, so the two strings
            // must change together.
            behavior.AddEventHandler("Activated", key, handler);
        }

        public static void RemoveActivatedEventHandler(this ActivatableBehavior behavior, object key)
        {
            behavior.RemoveEventHandler("Activated", key);
        }

        public static void AddActivationFocusChangedEventHandler(this ActivatableBehavior behavior, object key,
                                                                 Action<ActivationFocusChangedEventArgs> handler)
        {
            behavior.AddEventHandler("ActivationFocusChanged", key, handler);
        }

        public static void RemoveActivationFocusChangedEventHandler(this ActivatableBehavior behavior, object key)
        {
            behavior.RemoveEventHandler("ActivationFocusChanged", key);
        }

        #endregion

        #region GazeAwareBehavior

        public static void AddHasGazeChangedEventHandler(this GazeAwareBehavior behavior, object key,
                                                         Action<HasGazeChangedEventArgs> handler)
        {
            // Uses the same constant GazeAwareBehavior raises with, so handlers added here receive
            // its gaze changes.
            behavior.AddEventHandler(GazeAwareBehavior.HasGazeChangedToken, key, handler);
        }

        public static void RemoveHasGazeChangedEventHandler(this GazeAwareBehavior behavior, object key)
        {
            behavior.RemoveEventHandler(GazeAwareBehavior.HasGazeChangedToken, key);
        }

        #endregion

        #region PannableBehavior

        public static void AddPanEventHandler(this PannableBehavior behavior, object key, Action<PanEventArgs> handler)
        {
            behavior.AddEventHandler(PannableBehavior.PanToken, key, handler);
        }

        public static void RemovePanEventHandler(this PannableBehavior behavior, object key)
        {
            behavior.RemoveEventHandler(PannableBehavior.PanToken, key);
        }

        public static void AddStepEventHandler(this PannableBehavior behavior, object key, Action<StepEventArgs> handler)
        {
            behavior.AddEventHandler(PannableBehavior.StepToken, key, handler);
        }

        public static void RemoveStepEventHandler(this PannableBehavior behavior, object key)
        {
            behavior.RemoveEventHandler(PannableBehavior.StepToken, key);
        }

        #endregion
    }
}
