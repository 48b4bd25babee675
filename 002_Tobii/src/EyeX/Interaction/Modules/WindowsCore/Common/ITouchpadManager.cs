namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Common
{
    /// <summary>
    /// Class to track if any kind of touchpad manager has been initialized
    /// </summary>
    public interface ITouchpadManager
    {
        /// <summary>
        /// Flag that is true if a touchpad manager of any type is currently running
        /// </summary>
        bool IsAnyTouchpadRunning { get; }
        /// <summary>
        /// Flag that decides whether interactors should be running or not
        /// </summary>
        bool RequiresInteractors { get; }
    }
}
