/*
 * Creates zoomable interaction behaviors through the interaction object factory, with the behavior
 * type set and a mutable property bag, built from null, as data.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class ZoomableInterationBehavior : Behavior
    {
        public static ZoomableInterationBehavior Create()
        {
            // Data is given a fresh mutable bag rather than left unset.
            var mutablePropertyBag = new MutablePropertyBag(null);

            return InteractionObjectFactory.CreateObject<ZoomableInterationBehavior>(
                new
                {
                    BehaviorType = BehaviorType.ZoomableIntercation,
                    Data = mutablePropertyBag
                });
        }
    }
}
