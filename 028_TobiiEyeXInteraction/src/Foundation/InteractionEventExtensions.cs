/*
 * Inspects an interaction event's behaviors: lists them as text, tests for a behavior type, or
 * fetches the first behavior of a type.
 */
using System.Linq;
using System.Text;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation
{
    public static class InteractionEventExtensions
    {
        public static string BehaviorString(this InteractionEvent instance)
        {
            var builder = new StringBuilder();

            // Each behavior's text is followed by a space, so a non-empty result ends with a
            // trailing space and no behaviors give an empty string.
            foreach (var behavior in instance.Behaviors)
            {
                builder.Append(behavior);
                builder.Append(' ');
            }

            return builder.ToString();
        }

        public static bool HasBehaviorType(this InteractionEvent instance, BehaviorType behaviorType)
        {
            return instance.Behaviors != null
                && instance.Behaviors.Any(b => b.BehaviorType == behaviorType);
        }

        public static Behavior GetBehaviorType(this InteractionEvent instance, BehaviorType behaviorType)
        {
            // Returns null both when Behaviors is null and when no behavior has the requested
            // type.
            return instance.Behaviors != null
                ? instance.Behaviors.FirstOrDefault(b => b.BehaviorType == behaviorType)
                : null;
        }
    }
}
