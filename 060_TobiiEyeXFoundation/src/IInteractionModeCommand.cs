using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// A command that switches an interaction mode (action) on or off.
    /// </summary>
    public interface IInteractionModeCommand : IInteractionObject
    {
        ActionType ActionType { get; }
    }
}
