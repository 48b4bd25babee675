/*
 * Stores behaviors keyed by their type, at most one per type, and tells observers through the base
 * event registry when one is added or removed. A change raises "BehaviorChanged" with a (behavior,
 * added) tuple and clears the cached checksum. The behaviors' own checksums feed into the base
 * checksum through GetAdditionalChecksumData.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX
{
    /// <summary>
    /// An interactor for an object a user can look at or interact with.
    /// </summary>
    public abstract class Interactor : InteractorBase, IMutableBehaviorsInteractor, IInteractor, IChecksummable
    {
        private readonly ConcurrentDictionary<BehaviorType, IBehavior> _behaviors = new ConcurrentDictionary<BehaviorType, IBehavior>();

        protected Interactor(string id)
            : base(id)
        {
        }

        #region IBehaviorsInteractorBase
        public override IEnumerable<IBehavior> Behaviors { get { return _behaviors.Select(item => item.Value); } }

        public override bool TryGetBehavior(BehaviorType behaviorType, out IBehavior behavior)
        {
            return _behaviors.TryGetValue(behaviorType, out behavior);
        }
        #endregion


        #region IMutableBehaviorsInteractor
        public virtual void AddBehavior(IBehavior behavior)
        {
            // TryAdd fails when a behavior of the same type is already stored, and that failure
            // becomes an exception rather than a replacement.
            if (!_behaviors.TryAdd(behavior.BehaviorType, behavior))
            {
                throw new InvalidOperationException("Behavior type already exist.");
            }
            RaiseEvent("BehaviorChanged", Tuple.Create(behavior, true));
            InvalidateChecksum();
        }

        public virtual void RemoveBehavior(BehaviorType behaviorType)
        {
            IBehavior behavior;
            if (_behaviors.TryRemove(behaviorType, out behavior))
            {
                RaiseEvent("BehaviorChanged", Tuple.Create(behavior, false));
            }
            // This runs even when no behavior of that type was stored, so the checksum is
            // recomputed on the next request either way.
            InvalidateChecksum();
        }
        #endregion

        protected internal void AddBehaviorObserver<TBehavior>(object key, Action<TBehavior, bool> behaviorChanged)
            where TBehavior : class, IBehavior
        {
            AddEventHandler("BehaviorChanged", key, changedInteractor =>
            {
                var args = (Tuple<IBehavior, bool>) changedInteractor;

                // Observers hear only about behaviors of type TBehavior; any other behavior in the
                // tuple is ignored.
                var behavior = args.Item1 as TBehavior;
                if (behavior == null)
                {
                    return;
                }

                behaviorChanged.Invoke(behavior, args.Item2);
            });

            // After subscribing, a behavior that is already present is reported once as added, so
            // an observer registered late still learns of it.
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
            unchecked
            {
                // Multiply-and-add hash. With no behaviors the result is 17; with one behavior
                // whose checksum is 5 it is 17*23+5 = 396. unchecked makes the arithmetic wrap
                // instead of throwing on overflow.
                var behaviorChecksum = 17;
                foreach (var behavior in _behaviors.Values)
                {
                    behaviorChecksum = behaviorChecksum * 23 + behavior.GetChecksum();
                }
                return behaviorChecksum;
            }
        }
    }
}
