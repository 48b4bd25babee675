using System;
using Tobii.Interaction.Framework;
using Tobii.Experience.Logging.Abstractions;
using System.Collections.Concurrent;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// This class represents a CommandManager that manages commands between two connected components.
    /// Clients use this to register handlers for commands and to issue commands to the parent connector.
    /// </summary>
    public class CommandManager : ICommandManager
    {
        /// <summary>
        /// One entry per CommandType; the value may be a multicast delegate joining every handler
        /// registered for that type.
        /// </summary>
        private readonly ConcurrentDictionary<CommandType, Action<ICommand>> _commandHandlerMap = new ConcurrentDictionary<CommandType, Action<ICommand>>();

        /// <summary>
        /// The parent connector should use this to register handlers that it should use for the commands issued by the
        /// <see cref="ICommandManager"/> client
        /// </summary>
        /// <param name="commandHandler"></param>
        public void RegisterCommandHandler(ICommandHandler commandHandler)
        {
            // The handler's command type is read once, at registration, and fixes which entry the
            // handler joins.
            CommandType commandType = commandHandler.GetCommandType();

            // A second handler for the same type is combined with the delegate already stored
            // instead of replacing it, so every registered handler runs in registration order.
            // Registering the same handler twice makes it run twice.
            _commandHandlerMap.AddOrUpdate(
                commandType,
                commandHandler.HandleCommand,
                (key, action) => action + commandHandler.HandleCommand);
        }

        /// <summary>
        /// The parent connector can use this method to handle commands issued by the <see cref="ICommandManager"/> client.
        /// Make sure that all required <see cref="ICommandHandler"/>s are registered prior to calling this method or it
        /// will throw an exception.
        /// </summary>
        /// <param name="Command"></param>
        public void HandleCommand(ICommand Command)
        {
            CommandType commandType = Command.CommandType;

            Action<ICommand> commandHandler;
            // An unregistered type is logged and then thrown, never silently ignored.
            if (!_commandHandlerMap.TryGetValue(commandType, out commandHandler))
            {
                this.LogWarning($"No handler registered for the command '{commandType}'.");
                throw new Exception($"No handler registered for command {commandType}");
            }

            // With several handlers combined, an exception from one stops the ones after it.
            commandHandler(Command);
        }

    }
}
