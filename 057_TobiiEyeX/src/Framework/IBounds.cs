using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface of a Bounds object.
    /// </summary>
    public interface IBounds : IInteractionObject, IMutablePropertyBag
    {
        /// <summary>
        /// The type of the boundary.
        /// </summary>
        BoundsType BoundsType { get; }

        /// <summary>
        /// Hides the inherited Data and exposes it as a read-only bag.
        /// </summary>
        new IPropertyBag Data { get; }
    }
}
