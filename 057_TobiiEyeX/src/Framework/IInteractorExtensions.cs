/*
 * Finds a behavior of a given type on an interactor, optionally filtered by a predicate.
 * GetBehavior and HasBehavior both go through TryGetBehavior, so all three agree on the first
 * match in the interactor's order.
 */
using System.Linq;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    public static class IInteractorExtensions
    {
        public static bool TryGetBehavior(this IInteractor self, out IBehavior behavior, BehaviorType behaviorType, System.Predicate<IBehavior> condition = null)
        {
            if (condition == null)
            {
                // A null condition accepts every behavior, so only the type is matched.
                condition = a => true;
            }

            behavior = self.Behaviors.FirstOrDefault(b => b.BehaviorType == behaviorType && condition(b));
            return behavior != null;
        }

        public static IBehavior GetBehavior(this IInteractor self, BehaviorType behaviorType, System.Predicate<IBehavior> condition = null)
        {
            self.TryGetBehavior(out IBehavior behavior, behaviorType, condition);
            // Null when nothing matches.
            return behavior;
        }

        public static bool HasBehavior(this IInteractor self, BehaviorType behaviorType, System.Predicate<IBehavior> condition = null)
        {
            return self.TryGetBehavior(out var _, behaviorType, condition);
        }
    }
}
