using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    /// <summary>
    /// Fluent helpers for gaze-aware behaviors; each call adds a new handler that cannot be removed
    /// later.
    /// </summary>
    public static class GazeAwareBehaviorExtensions
    {
        /// <summary>
        ///     performs a given <see cref="Action" /> when the user's eyes are on a <see cref="GazeAwareBehavior" />
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="GazeAwareBehavior" /> object.</returns>
        public static GazeAwareBehavior HasGaze(this GazeAwareBehavior behavior, Action action)
        {
            // Adapts a parameterless action by discarding the interactor id.
            return behavior.HasGaze(id => action());
        }

        /// <summary>
        ///     performs a given <see cref="Action{T}" /> providing the interactor id when the user's eyes are on a <see cref="GazeAwareBehavior">Behavior</see>
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="GazeAwareBehavior" /> object.</returns>
        public static GazeAwareBehavior HasGaze(this GazeAwareBehavior behavior, BehaviorCallback action)
        {
            // One shared HasGazeChanged event serves both HasGaze and LostGaze; the flag selects
            // which transition triggers the action.
            behavior.AddHasGazeChangedEventHandler(Guid.NewGuid(), args =>
            {
                if (args.HasGaze)
                {
                    action(args.InteractorId);
                }
            });
            return behavior;
        }

        /// <summary>
        ///     performs a given <see cref="Action{T}" /> providing the interactor id when the user's eyes are on each <see cref="GazeAwareBehavior" />
        /// </summary>
        /// <param name="behaviors">the behavior collection</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="GazeAwareBehavior" /> collection.</returns>
        public static IEnumerable<GazeAwareBehavior> HasGaze(this IEnumerable<GazeAwareBehavior> behaviors, BehaviorCallback action)
        {
            // Materialised once so the returned collection is the same set of instances that got
            // handlers.
            var enumerable = behaviors as GazeAwareBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.HasGaze(action);
            }
            return enumerable;
        }

        /// <summary>
        ///     performs a given <see cref="Action" /> when the user's eyes are lost on a <see cref="GazeAwareBehavior" />
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="GazeAwareBehavior" /> object.</returns>
        public static GazeAwareBehavior LostGaze(this GazeAwareBehavior behavior, Action action)
        {
            return behavior.LostGaze(id => action());
        }

        /// <summary>
        ///     performs a given <see cref="Action{T}" /> providing the interactor id when the user's eyes are lost on a <see cref="GazeAwareBehavior" />
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="GazeAwareBehavior" /> object.</returns>
        public static GazeAwareBehavior LostGaze(this GazeAwareBehavior behavior, BehaviorCallback action)
        {
            behavior.AddHasGazeChangedEventHandler(Guid.NewGuid(), args =>
            {
                // Only the transition to no gaze triggers the action.
                if (!args.HasGaze)
                {
                    action(args.InteractorId);
                }
            });
            return behavior;
        }

        /// <summary>
        ///     performs a given <see cref="Action{T}" /> providing the interactor id when the user's eyes are lost on each <see cref="GazeAwareBehavior" />
        /// </summary>
        /// <param name="behaviors">the behavior collection</param>
        /// <param name="action">action to perform</param>
        /// <returns>a <see cref="GazeAwareBehavior" /> collection.</returns>
        public static IEnumerable<GazeAwareBehavior> LostGaze(this IEnumerable<GazeAwareBehavior> behaviors, BehaviorCallback action)
        {
            var enumerable = behaviors as GazeAwareBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.LostGaze(action);
            }
            return enumerable;
        }

        /// <summary>
        ///     Specifies the gaze aware delay of <see cref="GazeAwareBehavior"/> .
        /// </summary>
        /// <param name="behavior">the behavior object</param>
        /// <param name="delay">delay to use</param>
        /// <returns>a <see cref="GazeAwareBehavior"/> object.</returns>
        public static GazeAwareBehavior SetDelay(this GazeAwareBehavior behavior, TimeSpan delay)
        {
            // A delay of 0 switches to "Immediate" mode; any other delay sets the mode to "Enabled".
            behavior.Mode = (delay != TimeSpan.Zero) ? GazeAwareMode.Enabled : GazeAwareMode.Immediate;
            // Mode is set before DelayTime; each setter clears the cached checksum only when its
            // value actually changes.
            behavior.DelayTime = delay;
            return behavior;
        }

        /// <summary>
        ///     Specifies the gaze aware delay of each <see cref="GazeAwareBehavior" />.
        /// </summary>
        /// <param name="behaviors">the behavior collection</param>
        /// <param name="delay">delay to use</param>
        /// <returns>a <see cref="GazeAwareBehavior" /> collection.</returns>
        public static IEnumerable<GazeAwareBehavior> SetDelay(this IEnumerable<GazeAwareBehavior> behaviors, TimeSpan delay)
        {
            // Every behavior gets the same delay and therefore the same mode.
            var enumerable = behaviors as GazeAwareBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.SetDelay(delay);
            }
            return enumerable;
        }
    }
}
