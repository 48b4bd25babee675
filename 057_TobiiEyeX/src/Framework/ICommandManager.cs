namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface for managing commands.
    /// </summary>
    public interface ICommandManager
    {
        /// <summary>
        /// Registers a handler of a specific command type.
        /// </summary>
        /// <param name="commandHandler">A command handler that handles a specific command type</param>
        void RegisterCommandHandler(ICommandHandler commandHandler);

        /// <summary>
        /// Handling the supplied command.
        /// </summary>
        /// <param name="Command">Command to handle</param>
        void HandleCommand(ICommand Command);

    }
}
