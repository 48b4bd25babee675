using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    /// <summary>
    /// Fluent helpers for pannable behaviors; handlers added here use fresh keys and cannot be
    /// removed.
    /// </summary>
    public static class PannableBehaviorExtensions
    {
        /// <summary>
        ///     performs a given <see cref="PanCallback" /> when user's eyes is panning the Pannable.
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="PannableBehavior" /> object.</returns>
        public static PannableBehavior WhenPan(this PannableBehavior behavior, PanCallback action)
        {
            behavior.AddPanEventHandler(Guid.NewGuid(), args =>
            {
                action(args.InteractorId, args.VelocityX, args.VelocityY);
            });
            return behavior;
        }

        /// <summary>
        /// The sender passed to the handler is always null.
        /// </summary>
        public static PannableBehavior WhenPan(this PannableBehavior behavior, EventHandler<PanEventArgs> handler)
        {
            behavior.AddPanEventHandler(Guid.NewGuid(), args =>
            {
                handler(null, args);
            });
            return behavior;
        }

        /// <summary>
        ///     performs a given <see cref="PanCallback" /> when user's eyes is panning the Pannable.
        /// </summary>
        /// <param name="behaviors">the behavior collection</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="PannableBehavior" /> object.</returns>
        public static IEnumerable<PannableBehavior> WhenPan(this IEnumerable<PannableBehavior> behaviors,
            PanCallback action)
        {
            // Materialised once so a lazy sequence is not enumerated again and the same instances
            // are returned.
            var enumerable = behaviors as PannableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.WhenPan(action);
            }
            return enumerable;
        }

        public static IEnumerable<PannableBehavior> WhenPan(this IEnumerable<PannableBehavior> behaviors, EventHandler<PanEventArgs> handler)
        {
            var enumerable = behaviors as PannableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.WhenPan(handler);
            }
            return enumerable;
        }



        /// <summary>
        ///     performs a given <see cref="StepCallback" /> when user's eyes have stepped the Pannable
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="PannableBehavior" /> object.</returns>
        public static PannableBehavior WhenStep(this PannableBehavior behavior, StepCallback action)
        {
            behavior.AddStepEventHandler(Guid.NewGuid(), args =>
            {
                action(args.InteractorId, args.X, args.Y, args.Duration);
            });
            return behavior;
        }

        /// <summary>
        /// The sender passed to the handler is always null.
        /// </summary>
        public static PannableBehavior WhenStep(this PannableBehavior behavior, EventHandler<StepEventArgs> handler)
        {
            behavior.AddStepEventHandler(Guid.NewGuid(), args =>
            {
                handler(null, args);
            });
            return behavior;
        }

        /// <summary>
        ///     performs a given <see cref="StepCallback" /> when user's eyes have stepped the Pannable.
        /// </summary>
        /// <param name="behaviors">the behavior collection</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="PannableBehavior" /> object.</returns>
        public static IEnumerable<PannableBehavior> WhenStep(this IEnumerable<PannableBehavior> behaviors,
            StepCallback action)
        {
            var enumerable = behaviors as PannableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.WhenStep(action);
            }
            return enumerable;
        }

        public static IEnumerable<PannableBehavior> WhenStep(this IEnumerable<PannableBehavior> behaviors, EventHandler<StepEventArgs> handler)
        {
            var enumerable = behaviors as PannableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.WhenStep(handler);
            }
            return enumerable;
        }

        /// <summary>
        ///     Specifies the panning directions available on a <see cref="PannableBehavior" />.
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="direction">direction to use</param>
        /// <returns>a <see cref="PannableBehavior" /> object.</returns>
        public static PannableBehavior SetAvailableDirections(this PannableBehavior behavior, PanDirection direction)
        {
             // Replaces the directions; it does not add to the existing set.
             behavior.AvailableDirections = direction;
            return behavior;
        }

        /// <summary>
        ///     Specifies the panning directions available on each <see cref="PannableBehavior" />.
        /// </summary>
        /// <param name="behaviors">the behavior collection</param>
        /// <param name="direction">direction to use</param>
        /// <returns>a <see cref="PannableBehavior" /> object.</returns>
        public static IEnumerable<PannableBehavior> SetAvailableDirections(this IEnumerable<PannableBehavior> behaviors,
            PanDirection direction)
        {
            var enumerable = behaviors as PannableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.SetAvailableDirections(direction);
            }
            return enumerable;
        }

        /// <summary>
        ///     Specifies the panning profile of a <see cref="PannableBehavior" />.
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="profile">profile to use</param>
        /// <returns>a <see cref="PannableBehavior" /> object.</returns>
        public static PannableBehavior SetProfile(this PannableBehavior behavior, PanningProfile profile)
        {
            behavior.Profile = profile;
            return behavior;
        }

        /// <summary>
        ///     Specifies the panning profile of a <see cref="PannableBehavior" />.
        /// </summary>
        /// <param name="behaviors">the behavior collection</param>
        /// <param name="profile">profile to use</param>
        /// <returns>a <see cref="PannableBehavior" /> object.</returns>
        public static IEnumerable<PannableBehavior> SetProfile(this IEnumerable<PannableBehavior> behaviors, PanningProfile profile)
        {
            // Every behavior in the collection gets the same profile.
            var enumerable = behaviors as PannableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.SetProfile(profile);
            }
            return enumerable;
        }
    }
}
