using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface for handling a specific command type within a command manager.
    /// </summary>
    public interface ICommandHandler
    {
        /// <summary>
        /// Command a command.
        /// </summary>
        /// <param name="command">Command supplied to the handler</param>
        void HandleCommand(ICommand command);

        /// <summary>
        /// The type of command this handler handles.
        /// </summary>
        /// <returns>The command type</returns>
        CommandType GetCommandType();
    }
}
