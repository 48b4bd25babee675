using Tobii.EyeX.Common.Reflection.Internal;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Abstract base for interaction mode commands, which carry only an action type through
    /// reflection metadata.
    /// </summary>
    public abstract class InteractionModeCommandBase : InteractionObjectBase, IInteractionModeCommandWithReflectionMetadata
    {
        public abstract ActionType ActionType { get; }

        protected InteractionModeCommandBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }

    }
}
