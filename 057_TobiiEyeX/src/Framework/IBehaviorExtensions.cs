/*
 * Checks a behavior before use, and only Pan behaviors are inspected. A Pan behavior whose data
 * has PanHandsFree set to true is rejected with InvalidBehaviorException, and every other behavior
 * type passes unchecked.
 */
using System;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    public static class IBehaviorExtensions
    {
        public static void Validate(this IBehavior self)
        {
            if (self.BehaviorType == BehaviorType.Pan)
            {
                ValidatePannableBehavior(self);
            }
        }

        private static void ValidatePannableBehavior(IBehavior behavior)
        {
            if (behavior.Data.GetValue<bool>("PanHandsFree"))
            {
                throw new InvalidBehaviorException("Hands free panning is not supported!");
            }
        }
    }

    /// <summary>
    /// Thrown by Validate, with its text passed through as the exception message.
    /// </summary>
    public class InvalidBehaviorException : Exception
    {
        public InvalidBehaviorException(string message) : base(message)
        {
        }
    }
}
