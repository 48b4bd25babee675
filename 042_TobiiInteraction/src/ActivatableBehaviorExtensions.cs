using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.Interaction
{
    /// <summary>
    /// Fluent helpers that subscribe callbacks to ActivatableBehavior events and return the same
    /// instance or collection so calls can be chained.
    /// </summary>
    public static class ActivatableBehaviorExtensions
    {
        /// <summary>
        ///     Execute given action when tentative focus is tagged to <see cref="ActivatableBehavior" />
        ///     and set <see cref="ActivatableBehavior.TentativeFocusEnabled" /> to true.
        /// </summary>
        /// <param name="behavior"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior HasTentativeFocus(this ActivatableBehavior behavior, BehaviorCallback action)
        {
            // Tentative focus is turned on here because the handler below would otherwise never
            // see HasTentativeActivationFocus set.
            behavior.TentativeFocusEnabled = true;
            // Each call registers under a fresh Guid, so repeated calls add handlers instead of
            // replacing one, and the key is never returned, so these handlers cannot be removed
            // afterwards.
            behavior.AddActivationFocusChangedEventHandler(Guid.NewGuid(), args =>            
            {
                if (args.HasTentativeActivationFocus)
                {
                    action(args.InteractorId);
                }
            });
            return behavior;
        }
        /// <summary>
        ///     Execute given action when tentative focus is tagged to each <see cref="ActivatableBehavior" />
        ///     and set its <see cref="ActivatableBehavior.TentativeFocusEnabled" /> to true.
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static IEnumerable<ActivatableBehavior> HasTentativeFocus(this IEnumerable<ActivatableBehavior> behaviors,
                                                               BehaviorCallback action)
        {
            // Materialising once keeps a lazy sequence from being enumerated twice, which would
            // re-run a query and could act on different objects than the ones returned. An array
            // input is reused, not copied.
            var enumerable = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.HasTentativeFocus(action);
            }
            // The materialised array is returned, so chaining further helpers works on the same
            // behavior instances.
            return enumerable;
        }

        /// <summary>
        ///     Execute given action when activation focus is tagged to <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behavior"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior HasActivationFocus(this ActivatableBehavior behavior, BehaviorCallback action)
        {
            // No tentative-focus flag is set here; only full activation focus triggers the action.
            behavior.AddActivationFocusChangedEventHandler(Guid.NewGuid(), args =>
            {
                if (args.HasActivationFocus)
                {
                    action(args.InteractorId);
                }
            });
            return behavior;
        }
        /// <summary>
        ///     Execute given action when activation focus is tagged each <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static IEnumerable<ActivatableBehavior> HasActivationFocus(this IEnumerable<ActivatableBehavior> behaviors,
                                                               BehaviorCallback action)
        {
            var enumerable = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.HasActivationFocus(action);
            }
            return enumerable;
        }

        /// <summary>
        ///     Execute given action when activation or tentative focus is lost in <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behavior"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior LostFocus(this ActivatableBehavior behavior, BehaviorCallback action)
        {
            behavior.AddActivationFocusChangedEventHandler(Guid.NewGuid(), args =>
            {
                // Fires only when neither kind of focus remains, so losing full focus while
                // tentative focus remains does not count as lost.
                if (!args.HasActivationFocus && !args.HasTentativeActivationFocus)
                {
                    action(args.InteractorId);
                }
            });
            return behavior;
        }
        /// <summary>
        ///     Execute given action when activation or tentative focus is lost each <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static IEnumerable<ActivatableBehavior> LostFocus(this IEnumerable<ActivatableBehavior> behaviors,
                                                               BehaviorCallback action)
        {
            var enumerable = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.LostFocus(action);
            }
            return enumerable;
        }

        /// <summary>
        ///     Execute given action when focus is changed in <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behavior"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior WhenFocusChanged(this ActivatableBehavior behavior, ActivationFocusChangedCallback action)
        {
            // Passes both focus flags on every change, including changes the filtered helpers
            // above ignore.
            behavior.AddActivationFocusChangedEventHandler(Guid.NewGuid(), args =>
            {
                action(args.InteractorId, args.HasTentativeActivationFocus, args.HasActivationFocus);
            });
            return behavior;
        }
        /// <summary>
        ///     Execute given action when focus is changed in <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behavior"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="handler">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior WhenFocusChanged(this ActivatableBehavior behavior, System.EventHandler<ActivationFocusChangedEventArgs> handler)
        {
            behavior.AddActivationFocusChangedEventHandler(Guid.NewGuid(), args =>
            {
                // The sender is always null, since the wrapper has no access to the behavior's
                // event source.
                handler(null, args);
            });
            return behavior;
        }

        /// <summary>
        ///     Execute given action when focus is changed each <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static IEnumerable<ActivatableBehavior> WhenFocusChanged(this IEnumerable<ActivatableBehavior> behaviors,
                                                               ActivationFocusChangedCallback action)
        {
            var enumerable = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.WhenFocusChanged(action);
            }
            return enumerable;
        }

        /// <summary>
        ///     Execute given action when focus is changed each <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="handler">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static IEnumerable<ActivatableBehavior> WhenFocusChanged(this IEnumerable<ActivatableBehavior> behaviors,
                                                               System.EventHandler<ActivationFocusChangedEventArgs> handler)
        {
            var enumerable = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.WhenFocusChanged(handler);
            }
            return enumerable;
        }

        /// <summary>
        ///     Execute given action when activation is done in <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behavior"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior WhenActivated(this ActivatableBehavior behavior, BehaviorCallback action)
        {
            // A fresh key per call means the same action added twice runs twice per activation.
            behavior.AddActivatedEventHandler(Guid.NewGuid(), args =>
            {
                action(args.InteractorId);
            });
            return behavior;
        }
        /// <summary>
        ///     Execute given action when activation is done in <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behavior"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="handler">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior WhenActivated(this ActivatableBehavior behavior, System.EventHandler<BehaviorEventArgs> handler)
        {
            behavior.AddActivatedEventHandler(Guid.NewGuid(), args =>
            {
                // The sender is always null here as well.
                handler(null, args);
            });
            return behavior;
        }
        /// <summary>
        ///     Execute given action when activation is done in each <see cref="ActivatableBehavior" />
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="action">action to execute</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static IEnumerable<ActivatableBehavior> WhenActivated(this IEnumerable<ActivatableBehavior> behaviors, BehaviorCallback action)
        {
            var enumerable = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.WhenActivated(action);
            }
            return enumerable;
        }

        /// <summary>
        ///     Set <see cref="ActivatableBehavior.TentativeFocusEnabled" /> to given <see cref="ActivatableBehavior" />.
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="enabled">value to use</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior SetTentativeFocusEnabled(this ActivatableBehavior behaviors, bool enabled)
        {
            // The parameter is a single behavior despite its plural name.
            behaviors.TentativeFocusEnabled = enabled;
            return behaviors;
        }
        /// <summary>
        ///     Set <see cref="ActivatableBehavior.TentativeFocusEnabled" /> to given <see cref="ActivatableBehavior" />.
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="enabled">value to use</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static IEnumerable<ActivatableBehavior> SetTentativeFocusEnabled(this IEnumerable<ActivatableBehavior> behaviors, bool enabled)
        {
            var enumerable = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.SetTentativeFocusEnabled(enabled);
            }
            return enumerable;
        }
        /// <summary>
        ///     Set <see cref="ActivatableBehavior.SmallItemDetectionEnabled" /> to given <see cref="ActivatableBehavior" />.
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="enabled">value to use</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static ActivatableBehavior SetSmallItemDetectionEnabled(this ActivatableBehavior behaviors, bool enabled)
        {
            // Only the flag is set; no handler is registered.
            behaviors.SmallItemDetectionEnabled = enabled;
            return behaviors;
        }
        /// <summary>
        ///     Set <see cref="ActivatableBehavior.SmallItemDetectionEnabled" /> to given <see cref="ActivatableBehavior" />.
        /// </summary>
        /// <param name="behaviors"><see cref="ActivatableBehavior" /> to use</param>
        /// <param name="enabled">value to use</param>
        /// <returns><see cref="ActivatableBehavior" /> object</returns>
        public static IEnumerable<ActivatableBehavior> SetSmallItemDetectionEnabled(this IEnumerable<ActivatableBehavior> behaviors, bool enabled)
        {
            var enumerable = behaviors as ActivatableBehavior[] ?? behaviors.ToArray();
            foreach (var behavior in enumerable)
            {
                behavior.SetSmallItemDetectionEnabled(enabled);
            }
            return enumerable;
        }
    }
}
