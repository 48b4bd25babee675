/*
 * Looks up behaviors on interactors and attaches them fluently. Each With... method delegates to a
 * GetOrAdd overload, which returns the interactor's existing behavior of the requested class or
 * creates one with its parameterless constructor and adds it. There are single and sequence forms
 * for pannable, activatable and gaze-aware behaviors. The forms that take an action return the
 * interactors for chaining, and the others return the behaviors themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    /// <summary>
    /// Extension methods to get behaviors from interactors.
    /// </summary>
    public static class InteractorExtensions
    {
        /// <summary>
        /// Fetches a behavior with the provided BehaviorType.
        /// </summary>
        /// <typeparam name="TBehavior">The behavior type to fetch.</typeparam>
        /// <param name="interactor">The interactor.</param>
        /// <returns>The behavior of requested type or null if not found.</returns>
        public static TBehavior GetBehavior<TBehavior>(this IInteractor interactor) where TBehavior : class, IBehavior
        {
            // Matches on the behavior's runtime class rather than its BehaviorType, and returns
            // the first match in the order Behaviors enumerates.
            return interactor.Behaviors.FirstOrDefault(behavior => behavior is TBehavior) as TBehavior;
        }

        /// <summary>
        /// Fetches a behavior with the provided BehaviorType.
        /// </summary>
        /// <param name="interactor">The interactor.</param>
        /// <param name="type">The behavior type to fetch.</param>
        /// <returns>The behavior of requested type or null if not found.</returns>
        public static IBehavior GetBehavior(this IInteractor interactor, BehaviorType type)
        {
            IBehavior behavior;
            // The out value is returned whether or not the lookup succeeded; with Interactor's
            // dictionary lookup a miss leaves it null.
            interactor.TryGetBehavior(type, out behavior);
            return behavior;
        }

        /// <summary>
        /// The action runs only when a behavior of class TBehavior is present; otherwise it is
        /// never called and null is returned.
        /// </summary>
        internal static TBehavior ModifyBehavior<TBehavior>(this IInteractor interactor, Action<TBehavior> action) where TBehavior : class, IBehavior
        {
            var behavior = interactor.GetBehavior<TBehavior>();
            if (behavior == null)
            {
                return null;
            }
            action(behavior);
            return behavior;
        }

        public static PannableBehavior WithPannable(this IMutableBehaviorsInteractor interactor)
        {
            return interactor.GetOrAdd<PannableBehavior>();
        }

        public static IEnumerable<PannableBehavior> WithPannable(this IEnumerable<IMutableBehaviorsInteractor> interactors)
        {
            return interactors.GetOrAdd<PannableBehavior>();
        }

        public static TInteractor WithPannable<TInteractor>(this TInteractor interactor, Action<PannableBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactor.GetOrAdd(action);
        }

        public static IEnumerable<TInteractor> WithPannable<TInteractor>(this IEnumerable<TInteractor> interactors, Action<PannableBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactors.GetOrAdd(action);
        }

        public static ActivatableBehavior WithActivatable(this IMutableBehaviorsInteractor interactor)
        {
            return interactor.GetOrAdd<ActivatableBehavior>();
        }

        public static IEnumerable<ActivatableBehavior> WithActivatable(this IEnumerable<IMutableBehaviorsInteractor> interactors)
        {
            return interactors.GetOrAdd<ActivatableBehavior>();
        }

        public static TInteractor WithActivatable<TInteractor>(this TInteractor interactor, Action<ActivatableBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactor.GetOrAdd(action);
        }

        public static IEnumerable<TInteractor> WithActivatable<TInteractor>(this IEnumerable<TInteractor> interactors, Action<ActivatableBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactors.GetOrAdd(action);
        }

        public static GazeAwareBehavior WithGazeAware(this IMutableBehaviorsInteractor interactor)
        {
            return interactor.GetOrAdd<GazeAwareBehavior>();
        }

        public static IEnumerable<GazeAwareBehavior> WithGazeAware(this IEnumerable<IMutableBehaviorsInteractor> interactors)
        {
            return interactors.GetOrAdd<GazeAwareBehavior>();
        }

        public static TInteractor WithGazeAware<TInteractor>(this TInteractor interactor, Action<GazeAwareBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactor.GetOrAdd(action);
        }

        public static IEnumerable<TInteractor> WithGazeAware<TInteractor>(this IEnumerable<TInteractor> interactors, Action<GazeAwareBehavior> action) where TInteractor : IMutableBehaviorsInteractor
        {
            return interactors.GetOrAdd(action);
        }

        public static IEnumerable<TBehavior> GetOrAdd<TBehavior>(this IEnumerable<IMutableBehaviorsInteractor> interactors) where TBehavior : class, IBehavior, new()
        {
            // ToList runs the lookups now, so missing behaviors are added to every interactor
            // during this call rather than whenever the returned sequence is later enumerated.
            return interactors.Select(GetOrAdd<TBehavior>).ToList();
        }

        public static TInteractor GetOrAdd<TInteractor, TBehavior>(this TInteractor interactor, Action<TBehavior> action) where TInteractor : IMutableBehaviorsInteractor where TBehavior : class, IBehavior, new()
        {
            action(interactor.GetOrAdd<TBehavior>());
            return interactor;
        }

        public static IEnumerable<TInteractor> GetOrAdd<TInteractor, TBehavior>(this IEnumerable<TInteractor> interactors, Action<TBehavior> action) where TInteractor : IMutableBehaviorsInteractor where TBehavior : class, IBehavior, new()
        {
            // Materializes the input once, so the interactors that receive the behaviors are the
            // same ones returned. An array is reused as it is rather than copied.
            var interactorsArray = interactors as TInteractor[] ?? interactors.ToArray();
            // Gets or adds a TBehavior on each interactor before handing the resulting list to Do
            // along with the action.
            interactorsArray.Cast<IMutableBehaviorsInteractor>().GetOrAdd<TBehavior>().Do(action);
            return interactorsArray;
        }

        /// <summary>
        /// A missing behavior is detected by class, but AddBehavior on Interactor rejects
        /// duplicates by BehaviorType. So if a behavior of another class already holds that
        /// BehaviorType, the add throws InvalidOperationException.
        /// </summary>
        private static TBehavior GetOrAdd<TBehavior>(this IMutableBehaviorsInteractor interactor) where TBehavior : class, IBehavior, new()
        {
            var behavior = interactor.GetBehavior<TBehavior>();
            if (behavior == null)
            {
                behavior = new TBehavior();
                interactor.AddBehavior(behavior);
            }
            return behavior;
        }
    }
}
