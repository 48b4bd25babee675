using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Represents a command interaction object.
    /// </summary>
    public interface ICommand : IInteractionObject, IMutablePropertyBag
    {
        /// <summary>
        /// The command type.
        /// </summary>
        CommandType CommandType { get; }

        /// <summary>
        /// Hides the inherited Data and exposes it as a read-only bag.
        /// </summary>
        new IPropertyBag Data { get; }
    }
}
