/*
 * Reports whether the first RegionOfInterest behavior of an interactor has
 * IsSmallItemDetectionEnabled set to true. No such behavior, or a behavior without data, gives
 * false.
 */
using System;
using System.Linq;

using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core
{
    public static class InteractorExtensions
    {
        public static bool IsSmallItemDetectionEnabled(this IInteractor interactor)
        {
            var smallItemDetectionBehavior = interactor.Behaviors.FirstOrDefault(behavior => behavior.BehaviorType == Tobii.Interaction.Framework.BehaviorType.RegionOfInterest);
            if (smallItemDetectionBehavior != null && smallItemDetectionBehavior.Data != null)
                return (smallItemDetectionBehavior.Data.GetValueOrDefault<Boolean>("IsSmallItemDetectionEnabled"));
            return false;
        }
    }
}
