/*
 * Extension helpers over an interaction event's Behaviors collection, each treating a null
 * collection as empty: one joins the behaviors' string forms, one tests for a behavior type, and
 * one returns the first behavior of a type or null.
 */
using System.Linq;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class InteractionEventExtensions
    {
        public static string BehaviorString(this IInteractionEvent instance)
        {
            var behaviorString = string.Empty;
            if (instance.Behaviors == null) return behaviorString;
            foreach (var behavior in instance.Behaviors)
            {
                // Each behavior is followed by a space, so any non-empty result ends with a
                // trailing space.
                behaviorString += (behavior + " ");
            }
            return behaviorString;
        }

        public static bool HasBehaviorType(this IInteractionEvent instance, BehaviorType behaviorType)
        {
            if (instance.Behaviors == null) return false;
            return instance.Behaviors.Any(b => b.BehaviorType == behaviorType);
        }

        public static IBehavior GetBehaviorType(this IInteractionEvent instance, BehaviorType behaviorType)
        {
            if (instance.Behaviors != null)
            {
                return instance.Behaviors.FirstOrDefault(b => b.BehaviorType == behaviorType);
            }
            return null;
        }
    }
}
