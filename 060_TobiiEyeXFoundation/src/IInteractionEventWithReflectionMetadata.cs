/*
 * Marks an interaction event's interactor id and behaviors as reflected properties, shadowing the
 * framework interface members.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public interface IInteractionEventWithReflectionMetadata : Framework.IInteractionEvent
    {
        /// <summary>
        /// InteractorId carries a plain Property mark, unlike Behaviors, which is flagged for
        /// manual cloning.
        /// </summary>
        [Property]
        [ReflectingPropertyName("InteractorId")]
        new string InteractorId { get; }

        // Read-write, to be cloned from original
        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("Behaviors")]
        new IEnumerable<Framework.IBehavior> Behaviors { get; }
    }
}
