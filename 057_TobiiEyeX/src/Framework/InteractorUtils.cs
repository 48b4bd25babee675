/*
 * Decides whether two interactors match by checking, in order, enabled and deleted state, Z,
 * bounds when asked, and then behaviors pair by pair. The first difference returns false.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    public class InteractorUtils
    {
        public static bool CompareInteractors(IInteractor interactor1, IInteractor interactor2, bool compareBounds, bool useBoundsCache)
        {
            // Core Properties have to be equal
            if (interactor1.IsEnabled != interactor2.IsEnabled) return false;
            if (interactor1.IsDeleted != interactor2.IsDeleted) return false;

            // Z has to be equal
            if (interactor1.Z != interactor2.Z) return false;

            // Check bounds
            IBounds bounds1 = interactor1.Bounds;
            IBounds bounds2 = interactor2.Bounds;
            if (compareBounds)
            {
                // With the cache, only the resulting rectangles are compared, so the bounds types
                // are never checked. Without it, the types must match and the bounds property bags
                // are compared.
                if (useBoundsCache)
                {
                    if (!bounds1.ToRectangleNoTypeCheck().Equals(bounds2.ToRectangleNoTypeCheck()))
                    {
                        return false;
                    }
                }
                else
                {
                    if (bounds1.BoundsType != bounds2.BoundsType)
                    {
                        return false;
                    }

                    if (!PropertyBagUtils.ComparePropertyBags(bounds1.Data, bounds2.Data, false))
                    {
                        return false;
                    }
                }
            }

            IEnumerator<IBehavior> enum1 = interactor1.Behaviors.GetEnumerator();
            IEnumerator<IBehavior> enum2 = interactor2.Behaviors.GetEnumerator();

            // Behaviors are paired by position, and the loop stops when either sequence ends, so
            // only the overlapping prefix is compared. For three behaviors against two, the third
            // is never looked at, and enum2 is not advanced once enum1 runs out.
            while (enum1.MoveNext() && enum2.MoveNext())
            {
                IBehavior behavior1 = enum1.Current;
                IBehavior behavior2 = enum2.Current;

                if (behavior1.BehaviorType != behavior2.BehaviorType)
                {
                    return false;
                }

                if (!PropertyBagUtils.ComparePropertyBagsRecursive(behavior1.Data, behavior2.Data, false))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
