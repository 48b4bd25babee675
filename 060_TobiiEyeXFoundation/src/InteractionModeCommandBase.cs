/*
 * Declares the abstract base for interaction mode commands, leaving ActionType to subclasses and
 * passing the reflection model through to InteractionObjectBaseOld.
 */
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class InteractionModeCommandBase : InteractionObjectBaseOld, IInteractionModeCommandWithReflectionMetadata
    {
        public abstract ActionType ActionType { get; }

        protected InteractionModeCommandBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }

    }
}
