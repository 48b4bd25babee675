using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An event for an interaction object.
    /// </summary>
    public interface IInteractionEvent : IInteractionObject, IMutablePropertyBag
    {
        /// <summary>
        /// Specifies the interactor associated with this event.
        /// </summary>
        /// <value>ID of associated interactor</value>
        string InteractorId { get; }

        /// <summary>
        /// Specifies the behaviors associated with this event.
        /// </summary>
        /// <value>Associated behaviors</value>
        IEnumerable<IBehavior> Behaviors { get; }
    }
}
