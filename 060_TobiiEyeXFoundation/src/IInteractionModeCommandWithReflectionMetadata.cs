/*
 * Shadows ActionType from the interaction mode command interface so it is reflected as ActionType
 * and flagged to be cloned by hand.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public interface IInteractionModeCommandWithReflectionMetadata : Framework.IInteractionModeCommand
    {
        [Property(IsClonedManually = true)]
        [ReflectingPropertyName("ActionType")]
        new Tobii.Interaction.Framework.ActionType ActionType { get; }
    }
}
