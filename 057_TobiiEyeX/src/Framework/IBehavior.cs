using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Behavior that can be added to Interactors
    /// </summary>
    public interface IBehavior : IInteractionObject, IMutablePropertyBag
    {
        /// <summary>
        /// The type of Behavior.
        /// </summary>
        BehaviorType BehaviorType { get; }

        /// <summary>
        /// Hides the inherited Data and exposes it as a read-only bag.
        /// </summary>
        new IPropertyBag Data { get; }
    }
}
