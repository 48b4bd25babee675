namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    /// <summary>
    /// Used to detect whether a third party touchpad is on.
    /// </summary>
    public interface ITouchpadManager
    {
        /// <summary>
        /// Finds out whether any of the alternative touch pads are running.
        /// </summary>
        bool IsAnyTouchpadRunning { get; }
        /// <summary>
        /// Whether interactors must be created while a touchpad is running.
        /// </summary>
        bool RequiresInteractors { get; }
    }
}
