using System;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Adds a handler overload that takes a command type and a delegate.
    /// </summary>
    public static class ICommandManagerExtensions
    {
        /// <summary>
        /// Register for commands. (Strongly typed version).
        /// </summary>
        /// <param name="commandType">Type of command to handle.</param>
        /// <param name="handleCommand">Command handler. Called when a command of type commandType is received.</param>
        public static void RegisterCommandHandler(this ICommandManager self, CommandType commandType, Action<ICommand> handleCommand)
        {
            // Wraps the delegate in a DelegateCommandHandler, so callers need not write a handler
            // class.
            self.RegisterCommandHandler(new DelegateCommandHandler(commandType, handleCommand));
        }
    }
}
