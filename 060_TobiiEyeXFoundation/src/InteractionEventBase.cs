/*
 * Declares the abstract base for interaction events: subclasses supply the interactor id and the
 * behaviors, and the reflection model passes to the base.
 */
using System.Collections.Generic;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class InteractionEventBase : InteractionObjectBaseOld, IInteractionEventWithReflectionMetadata
    {
        public abstract string InteractorId { get; }
        public abstract IEnumerable<IBehavior> Behaviors { get; }

        protected InteractionEventBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }
    }
}
