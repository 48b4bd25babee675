using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    /// <summary>
    /// Base class for interactors.
    /// If you expose and store behaviors outside this class,
    /// you are responseable for keeping it synchronized.
    /// </summary>
    public abstract class Interactor : InteractorBase, IMutableBehaviorsInteractor
    {
        /// <summary>
        /// Keyed by behaviour type, so an interactor holds at most one behaviour of each type.
        /// </summary>
        private readonly ConcurrentDictionary<BehaviorType, IBehavior> _behaviors = new ConcurrentDictionary<BehaviorType, IBehavior>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Interactor Id. Generated if passed value is null</param>
        protected Interactor(string id)
            : base(id)
        {
        }

        /// <summary>
        /// Get the behaviors.
        /// </summary>
        public override IEnumerable<IBehavior> Behaviors
        {
            // Built lazily, so enumeration sees the dictionary as it is then, and may reflect
            // changes made by other threads.
            get { return _behaviors.Select(item => item.Value); }
        }

        /// <summary>
        /// Try to fetch a behavior.
        /// </summary>
        /// <param name="behaviorType">Behavior type to fetch.</param>
        /// <param name="behavior">Null if has no behaviors.</param>
        /// <returns>True if interactor has a matching behavior.</returns>
        public override bool TryGetBehavior(BehaviorType behaviorType, out IBehavior behavior)
        {
            return _behaviors.TryGetValue(behaviorType, out behavior);
        }

        /// <summary>
        /// Add a behavior to the interactor.
        /// </summary>
        /// <param name="behavior">Behavior to add.</param>
        /// <exception cref="InvalidOperationException">if behavior with same behavior type has already been added.</exception>
        public virtual void AddBehavior(IBehavior behavior)
        {
            // TryAdd makes adding a duplicate type fail even when two threads add at once; the
            // event and checksum update happen only after a successful add.
            if (!_behaviors.TryAdd(behavior.BehaviorType, behavior))
            {
                throw new InvalidOperationException("Behavior type already exist.");
            }
            RaiseEvent("BehaviorChanged", Tuple.Create(behavior, true));
            InvalidateChecksum();
        }

        /// <summary>
        /// Remove a behavior from the interactor.
        /// </summary>
        /// <param name="behaviorType">The behavior type to remove.</param>
        public virtual void RemoveBehavior(BehaviorType behaviorType)
        {
            IBehavior behavior;
            if (_behaviors.TryRemove(behaviorType, out behavior))
            {
                RaiseEvent("BehaviorChanged", Tuple.Create(behavior, false));
            }
            // The checksum is cleared even when nothing was removed.
            InvalidateChecksum();
        }

        protected internal void AddBehaviorObserver<TBehavior>(object key, Action<TBehavior, bool> behaviorChanged)
            where TBehavior : class, IBehavior
        {
            // The handler is keyed so RemoveBehaviorObserver can detach it; changes to behaviours
            // of other types are filtered out.
            AddEventHandler("BehaviorChanged", key, args =>
            {
                var behaviorArgs = (Tuple<IBehavior, bool>)args;

                var behavior = behaviorArgs.Item1 as TBehavior;
                if (behavior == null)
                {
                    return;
                }

                behaviorChanged(behavior, behaviorArgs.Item2);
            });
            // After registering, the observer is told at once about a behaviour already present,
            // so it does not miss one added earlier.
            var existingBehavior = this.GetBehavior<TBehavior>();
            if (existingBehavior == null)
            {
                return;
            }
            behaviorChanged(existingBehavior, true);
        }

        protected internal void RemoveBehaviorObserver(object key)
        {
            RemoveEventHandler("BehaviorChanged", key);
        }

        protected override int GetAdditionalChecksumData()
        {
            // Seeded with 17 so that an interactor with no behaviours still adds a fixed, nonzero
            // term to the checksum.
            var result = 17;
            foreach (var b in _behaviors.Values)
            {
                result = result * 23 + b.GetChecksum();
            }
            return result;
        }
    }
}
