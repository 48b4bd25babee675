using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    /// <summary>
    /// A behavior the touchpad behavior factory creates and releases; its activator runs and halts it.
    /// </summary>
    public interface ITouchPadBehavior : IRunnable
    {
    }
}
